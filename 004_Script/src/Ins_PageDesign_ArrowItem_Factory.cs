using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a ArrowItem view from a prefab.
/// </summary>
public class Ins_PageDesign_ArrowItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_ArrowItem>
{
}
