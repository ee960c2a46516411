using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that makes a ColorGuideItem view from a prefab.
/// </summary>
public class Ins_PageDesign_ColorGuideItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_ColorGuideItem>
{
}
