/*
 * On the macOS player only, Awake hides the serialized Windows menu bar widget and adds 30 to the
 * absolute offset of each listed widget's top anchor. On any other platform it returns without
 * changing anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.UI_Script
{
    public class UILayoutAdjustmentBasedOnPlatform_InsructionMode : MonoBehaviour
    {
        [SerializeField] private UIWidget uiMenubarForWindows;

        [SerializeField] private List<UIWidget> uiWidgetsToOffset = new List<UIWidget>();

        protected void Awake()
        {
            if (Application.platform != RuntimePlatform.OSXPlayer)
            {
                return;
            }
            
            uiMenubarForWindows.gameObject.SetActive(false);
            
            foreach (UIWidget uiWidget in uiWidgetsToOffset)
            {
                uiWidget.topAnchor.absolute += 30;
            }
        }
    }
}
