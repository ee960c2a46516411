using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a CalloutArrowItem view from a prefab.
/// </summary>
public class Ins_PageDesign_CalloutArrowItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_CalloutArrowItem>
{
}
