/*
 * Runs the selection-mode pop-up list. On Start it clears the indicator of each menu item except
 * the one for the current mode, then opens a shadow panel just beneath the list. Clicking the
 * shadow destroys the list's game object. OnDestroy then returns the button that opened the list
 * to Normal and hides the shadow.
 */
using System;
using UnityEngine;
using Zenject;

public class ToolBar_SelectPopUpList : MonoBehaviour
{
    [SerializeField]
    private SBPopUpList _popUpList;
    
    [SerializeField]
    private UIWidget _widget;
    
    [Inject]
    private OverlayShadowPanelRoot _overlayShadowPanelRoot;
    
    [Inject]
    private Preferences _preferences;
    
    private OverlayShadowPanel _overlayShadowPanel;
   
    [SerializeField]
    private SBMenuItem_Style1 _default;
    
    [SerializeField]
    private SBMenuItem_Style1 _color;
    
    [SerializeField]
    private SBMenuItem_Style1 _type;
    
    [SerializeField]
    private SBMenuItem_Style1 _colorNType;
    
    [SerializeField]
    private SBMenuItem_Style1 _connected;

    [SerializeField]
    private SBMenuItem_Style1 _rotate;
    
    void Start()
    {
        UpdateCurrentSelection();

        ShowShadowPanel();
    }

    private void OnDestroy()
    {
        // The parent may be either of two button types, and whichever is found is reset to Normal
        // so it no longer shows pressed after the list closes.
        if (_popUpList.Parent != null)
        {
            if (_popUpList.Parent.GetComponent<ToolBar_Select_DropDownButton>() != null)
            {
                _popUpList.Parent.GetComponent<ToolBar_Select_DropDownButton>().SetState(SBButtonColor.State.Normal, false);
            }
            else if (_popUpList.Parent.GetComponent<Ins_ToolBar_Select>() != null)
            {
                _popUpList.Parent.GetComponent<Ins_ToolBar_Select>().SetState(SBButtonColor.State.Normal, false);
            }
        }

        // The shadow is hidden only if ShowShadowPanel ran and stored a panel.
        if (_overlayShadowPanel != null)
        {
            _overlayShadowPanelRoot.Hide();
        }
    }

    /// <summary>
    /// The item for the current mode is left untouched rather than switched on, so it keeps its
    /// existing indicator. The rotate item may be unassigned, and its Unity null check then skips
    /// it.
    /// </summary>
    private void UpdateCurrentSelection()
    {
        if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Default)
        {
            _default.showIndicator(false);
        }

        if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Color)
        {
            _color.showIndicator(false);
        }

        if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Type)
        {
            _type.showIndicator(false);
        }

        if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.ColorNType)
        {
            _colorNType.showIndicator(false);
        }

        if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Connected)
        {
            _connected.showIndicator(false);
        }

        if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Rotate && _rotate)
        {
            _rotate.showIndicator(false);
        }
    }

    private void ShowShadowPanel()
    {
        // One depth step below the widget's panel puts the shadow underneath the list.
        _overlayShadowPanel =
            _overlayShadowPanelRoot.Show(_widget.panel.depth - 1, _widget.tag, false);

        _overlayShadowPanel.OnClicked += HandleClickOnShadowPanel;
    }
    
    private void HandleClickOnShadowPanel()
    {
        Destroy(gameObject);
    }
}
