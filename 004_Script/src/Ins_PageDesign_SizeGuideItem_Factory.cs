/*
 * Zenject factory creating a size guide item from a GameObject.
 */
using Zenject;

public class Ins_PageDesign_SizeGuideItem_Factory :
    PlaceholderFactory<UnityEngine.GameObject, Ins_PageDesign_SizeGuideItem>
{
}
