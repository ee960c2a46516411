/*
 * On the UpdateAnchors message, stretches each child widget to the parent widget's width and
 * reflows the UIFlow.
 */
using UnityEngine;

public class RightPanelFlowLayout : MonoBehaviour {
    private void UpdateAnchors() {
        int width = transform.parent.GetComponent<UIWidget>().width;
        for (int i = 0; i < transform.childCount; i++) {
            // Every child needs a UIWidget.
            transform.GetChild(i).GetComponent<UIWidget>().width = width;
        }

        GetComponent<UIFlow>().Reposition();
    }
}
