using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a StepItem_PartItem view from a prefab.
/// </summary>
public class Ins_PageDesign_StepItem_PartItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_StepItem_PartItem>
{
}
