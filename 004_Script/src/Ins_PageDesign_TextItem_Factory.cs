using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a TextItem view from a prefab.
/// </summary>
public class Ins_PageDesign_TextItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_TextItem>
{
}
