/*
 * Chooses which popup list the viewport opens. When SelectingCount is zero but
 * SelectingListSelectables is non-empty or a selectable is being pointed at, it creates the prefab
 * in _referenceImagePopupListPrefab through PopupListPrefabFactory. Every other case uses the base
 * class popup.
 */
using UnityEngine;

namespace Script.UI_Script.Viewport
{
    public class SBPopupListRoot_Viewport : SBPopupListRoot
    {
        [SerializeField] private GameObject _referenceImagePopupListPrefab;
        
        protected override GameObject CreatePopupList()
        {
            if (SelectionManager.Instance.SelectingCount == 0)
            {
                if (SelectionManager.Instance.SelectingListSelectables.Count > 0 ||
                    SelectionManager.Instance.PointingBrickInfo.PointingSelectable != null)
                {
                    return PopupListPrefabFactory.Create(_referenceImagePopupListPrefab).gameObject;
                }
            }
            
            return base.CreatePopupList();
        }
    }
}
