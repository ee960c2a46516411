using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a PageCardItem view from a prefab.
/// </summary>
public class Ins_PageDesign_PageCardItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_PageCardItem>
{
}
