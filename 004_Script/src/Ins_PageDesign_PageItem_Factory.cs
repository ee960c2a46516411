using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a PageItem view from a prefab.
/// </summary>
public class Ins_PageDesign_PageItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_PageItem>
{
}
