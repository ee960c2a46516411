/*
 * Zenject factory creating a slot item from a given prefab.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_SlotItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_SlotItem>
{
}
