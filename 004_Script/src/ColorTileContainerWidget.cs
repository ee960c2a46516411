/*
 * A collapsible, titled container that lays out tiles with UIFlow. Its public methods look up
 * child components on demand, so they can be called before Start. UpdateFlowLayout reflows the
 * tiles, sets the collapse height from the content and reports through onResizeWidget; it also
 * runs on every change of this object's UIWidget. The title's collapse icon toggles the widget and
 * updates its arrow.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorTileContainerWidget : MonoBehaviour {
    public delegate void VoidDelegator();

    public VoidDelegator onResizeWidget;

    private UISprite uiSprite_CollapseIcon;

    private UILabel titleLabel;

    private UIFlow flowLayout;

    private CollapsableWidget collapsableWidget;

    /// <summary>
    /// The icon follows collapsableWidget.isCollapsed; the state argument is not used.
    /// </summary>
    private void OnFinishTweenCollapsableWidget(bool state) {
        if (collapsableWidget.isCollapsed) {
            uiSprite_CollapseIcon.spriteName = "steps-right";
        }
        else {
            uiSprite_CollapseIcon.spriteName = "steps-down";
        }

        if (onResizeWidget != null) {
            onResizeWidget();
        }
    }

    public void addTileGO(GameObject tileGO) {
        if (flowLayout == null) {
            getComponents();
        }

        flowLayout.AddChild(tileGO.transform);
        tileGO.transform.localScale = Vector3.one;
    }

    public List<Transform> getChildList() {
        if (flowLayout == null) {
            getComponents();
        }

        return flowLayout.GetChildList();
    }

    public void setArrangement(UIFlow.Arrangement arrangement) {
        if (flowLayout == null) {
            getComponents();
        }

        flowLayout.arrangement = arrangement;
    }

    public void UpdateFlowLayout() {
        if (flowLayout == null) {
            getComponents();
        }

        flowLayout.Reposition();
        // The height kept for expanding is the flow's height plus 30.
        collapsableWidget.ChangeOriginalHeight(flowLayout.height + 30);
        if (onResizeWidget != null) {
            onResizeWidget();
        }
    }

    public void setTitle(string newTitle) {
        if (titleLabel == null) {
            getComponents();
        }

        titleLabel.text = newTitle;
    }

    private void OnClickCollapseIcon(GameObject obj) {
        collapsableWidget.CollapseNExpansion();
        // Updates the icon right away instead of waiting for the tween's end callback.
        OnFinishTweenCollapsableWidget(false);
    }

    private void getComponents() {
        titleLabel = transform.Find("Title").GetComponentInChildren<UILabel>();
        flowLayout = transform.Find("Container").GetComponent<UIFlow>();
        collapsableWidget = transform.GetComponent<CollapsableWidget>();
        uiSprite_CollapseIcon = transform.Find("Title").Find("CollapseIcon").GetComponent<UISprite>();
    }

    private void Start() {
        // A public method may already have run getComponents before Start.
        if (titleLabel == null) {
            getComponents();
        }

        // Plain assignment, so this replaces any other onFinishTween handler.
        collapsableWidget.onFinishTween = OnFinishTweenCollapsableWidget;
        GetComponent<UIWidget>().onChange += UpdateFlowLayout;
        uiSprite_CollapseIcon.GetComponent<UIEventListener>().onClick += OnClickCollapseIcon;
    }
}
