/*
 * A toolbar button that switches the tool to Select when clicked, and whose popup list picks the
 * selection mode or inverts the selection. Start fetches the SBButton and SBPopupListRoot,
 * subscribes to the popup and to the preference events, then draws the icon. Both preference
 * events run updateIcon and updateCursor, so the icon, the pressed look and the cursor follow the
 * stored tool and selection mode however they change.
 */
using UnityEngine;
using Script.Services;

public class Ins_ToolBar_Select : MonoBehaviour {

    private SBButton                button              = null;
    /// <summary>
    /// Mirrors whether the last SetState was Pressed. OnHover leaves a pressed button alone so
    /// hover cannot undo the pressed look.
    /// </summary>
    private bool                    isPressed           = false;
    private SBPopupListRoot         popUpListRoot       = null;

    public UISprite                 targetIcon          = null;

    public void SetState(SBButtonColor.State state, bool immediate) {
        button.SetState(state, immediate);

        if( state == SBButtonColor.State.Pressed ) {
            isPressed   = true;
        } else {
            isPressed   = false;
        }
    }

    void OnHover(bool isOver) {
        if( isPressed )
            return;

        if( isOver )
            SetState(SBButtonColor.State.Hover, false);
        else
            SetState(SBButtonColor.State.Normal, false);
    }

    /// <summary>
    /// The parameter shadows the field. A press shows the pressed look. On release, the tool mode
    /// changes only if the touch is still over this button; redrawing is left to updateIcon.
    /// </summary>
    void OnPress(bool isPressed) {
		if (isPressed) {
			SetState (SBButtonColor.State.Pressed, false);
		}
		else {
			if (UICamera.currentTouch.current == gameObject) {
				Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
			} 
		}
    }

    /// <summary>
    /// Picks the sprite for the stored selection mode; a mode with no case keeps the current
    /// sprite. The pressed look is shown exactly when the tool mode is Select.
    /// </summary>
    void updateIcon() {
        
        switch (Preferences.Instance.BelleMexConfig.Ins_SelectionMode) {
            case SelectionModeType.Default:
                targetIcon.spriteName   = "select-14px";
                break;
            case SelectionModeType.Color:
                targetIcon.spriteName   = "select-color-14px";
                break;
            case SelectionModeType.ColorNType:
                targetIcon.spriteName   = "select-type-color-14px";
                break;
            case SelectionModeType.Connected:
                targetIcon.spriteName   = "select-connected-14px";
                break;
            case SelectionModeType.Type:
                targetIcon.spriteName   = "select-type-14px";
                break;
        }

        if ( Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select ) {
            SetState(SBButtonColor.State.Pressed, false);
        } else {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    void updateCursor() {
        if(MouseCursorManager.Current != null )
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
    }

    /// <summary>
    /// Shared by the selection-mode and tool-mode events, so either change refreshes the icon, the
    /// pressed state and the cursor.
    /// </summary>
    void hanldeOnChangedSelectionMode() {
        updateIcon();
        updateCursor();
    }

    void initEventHandler() {
        Preferences.Instance.BelleMexConfig.onChangedInsSelectionMode += hanldeOnChangedSelectionMode;

        Preferences.Instance.BelleMexConfig.onChangedToolMode += hanldeOnChangedSelectionMode;

        // popuplist
        popUpListRoot.onSelectMenuItem += onSelectMenuItem;        
    }

    /// <summary>
    /// Matches the item's OriginalText exactly; unmatched text does nothing. Invert Selection goes
    /// to MenuHandler when it exists and otherwise to Ins_MenuHandler.
    /// </summary>
    void onSelectMenuItem(SBMenuItem menuItem) {
        if( menuItem.OriginalText.Equals("Default Select")) {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode   = SelectionModeType.Default;
        } else if( menuItem.OriginalText.Equals("By Color")) {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode   = SelectionModeType.Color;
        } else if( menuItem.OriginalText.Equals("By Type")) {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode   = SelectionModeType.Type;
        } else if( menuItem.OriginalText.Equals("By Type and Color")) {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode   = SelectionModeType.ColorNType;
        } else if (menuItem.OriginalText.Equals("By Connected")) {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode   = SelectionModeType.Connected;
        } else if( menuItem.OriginalText.Equals("Invert Selection")) {
            if( MenuHandler.Current != null ) {
                MenuHandler.Current.InvertSelection();
            } else {
                Ins_MenuHandler.Current.InvertSelection();
            }
        }
    }

    /// <summary>
    /// Must run before initEventHandler, which subscribes to popUpListRoot.
    /// </summary>
    void getComponents() {
        button                      = GetComponent<SBButton>();
        popUpListRoot               = GetComponent<SBPopupListRoot>();
    }

    void OnDestroy() {
		Preferences.Instance.BelleMexConfig.onChangedInsSelectionMode -= hanldeOnChangedSelectionMode;
		Preferences.Instance.BelleMexConfig.onChangedToolMode -= hanldeOnChangedSelectionMode;
    }

    // Use this for initialization
    void Start () {
        getComponents();
        initEventHandler();
        // Draws the initial icon and pressed state, since no preference event has fired yet.
        updateIcon();
	}

	/// <summary>
	/// The tooltip text and shortcut follow the current selection mode. Hiding does nothing here.
	/// </summary>
	void OnTooltip(bool isShow) {
		if(isShow) {
			switch(Preferences.Instance.BelleMexConfig.Ins_SelectionMode) {
			case SelectionModeType.Default:
				TooltipService.Instance.ShowTooltip("Select and move parts", KeyboardShortcutItemT.SelectMode_Default);
				break;
			case SelectionModeType.Color:
				TooltipService.Instance.ShowTooltip("Select parts of same color", KeyboardShortcutItemT.SelectMode_Color);
				break;
			case SelectionModeType.Type:
				TooltipService.Instance.ShowTooltip("Select parts of same type",  KeyboardShortcutItemT.SelectMode_Type);
				break;
			case SelectionModeType.ColorNType:
                TooltipService.Instance.ShowTooltip("Select parts of same type and color", KeyboardShortcutItemT.SelectMode_Color_Type);
				break;
			case SelectionModeType.Connected:
                TooltipService.Instance.ShowTooltip("Select parts that are connected", KeyboardShortcutItemT.SelectMode_Connected);
				break;
			}
		} 
	}
}
