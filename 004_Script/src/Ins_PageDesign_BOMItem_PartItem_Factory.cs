/*
 * Zenject factory whose Create takes a GameObject and returns a part item.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMItem_PartItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_BOMItem_PartItem>
{

}
