/*
 * Zenject factory that creates a BrickTexture_Recent from a GameObject, such as the prefab
 * RecentWidget passes.
 */
using UnityEngine;
using Zenject;

#pragma warning disable 0168
#pragma warning disable 0219
namespace Script.UI_Script.RecentWidget
{
    public class BrickTexture_Recent_Factory : PlaceholderFactory<GameObject, BrickTexture_Recent>
    {
    }
}
