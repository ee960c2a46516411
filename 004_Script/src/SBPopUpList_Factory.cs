/*
 * Zenject factory that builds an SBPopUpList from a given prefab GameObject.
 */
using UnityEngine;
using Zenject;

public class SBPopUpList_Factory : PlaceholderFactory<GameObject, SBPopUpList>
{
}
