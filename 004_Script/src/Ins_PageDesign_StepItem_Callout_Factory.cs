using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a StepItem_Callout view from a prefab.
/// </summary>
public class Ins_PageDesign_StepItem_Callout_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_StepItem_Callout>
{
}
