using UnityEngine;

/// <summary>
/// A drop-down of the preferences window: reports the item chosen in the popup list beside it.
/// </summary>
public class Preference_Currency : MonoBehaviour
{
    public delegate void OnChangeDelegate(SBMenuItem menuItem);

    public OnChangeDelegate onChange;

    void Awake()
    {
        GetComponent<SBPopupListRoot>().onSelectMenuItem += item => onChange?.Invoke(item);
    }
}
