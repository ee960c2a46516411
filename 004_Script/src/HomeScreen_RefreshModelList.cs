using System;
using UnityEngine;

/// <summary>
/// The home screen gallery's refresh button; a click asks the gallery to load its models again.
/// </summary>
public class HomeScreen_RefreshModelList : MonoBehaviour
{
    public static event Action onClick;

    void OnClick()
    {
        onClick?.Invoke();
    }
}
