using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a ImageItem view from a prefab.
/// </summary>
public class Ins_PageDesign_ImageItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_ImageItem>
{
}
