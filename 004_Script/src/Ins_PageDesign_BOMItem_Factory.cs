/*
 * A Zenject factory that creates an Ins_PageDesign_BOMItem from a GameObject argument.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_BOMItem>
{
}
