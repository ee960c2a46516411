/*
 * Drives the select tool's toolbar button. A completed press over it makes Select the tool mode.
 * Its sprite, pressed look and tooltip follow the selection mode and tool mode in the injected
 * Preferences config. Init must have supplied the services before Start, because Start subscribes
 * one handler to both change events and draws the first icon. OnDestroy removes both
 * subscriptions.
 */
using UnityEngine;
using Zenject;
using Script.Services;
using Script.UI_Script.ActionPalette;

public class ToolBar_Select : MonoBehaviour
{ 
    [SerializeField]
    private string _helpLink = "https://help.example/hc/en-us/articles/5410231515543-Selection-tool";

    [SerializeField]
    private SBButton _button;
    
    private IActionPaletteService _actionPaletteService;
    private Preferences _preferences;
    private ITooltipService _tooltipService;
    /// <summary>
    /// True while the button shows Pressed, so hovering cannot replace the pressed look.
    /// </summary>
    private bool _isPressed;

    [Inject]
    public void Init(IActionPaletteService actionPaletteService, Preferences preferences, ITooltipService tooltipService)
    {
        _actionPaletteService = actionPaletteService;
        _preferences = preferences;
        _tooltipService = tooltipService;
    }

    /// <summary>
    /// Every state change goes through here so _isPressed stays in step with the button; any state
    /// other than Pressed clears the flag.
    /// </summary>
    private void SetState(SBButtonColor.State state, bool immediate)
    {
        _button.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed)
        {
            _isPressed = true;
            return;
        }

        _isPressed = false;
    }

    private void OnHover(bool isOver)
    {
        if (_isPressed == false)
        {
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// On release the tool mode changes only when the touch's current object is still this button,
    /// so dragging off before letting go leaves the mode unchanged.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed == true)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else if (UICamera.currentTouch.current == gameObject)
        {
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        }
    }

    /// <summary>
    /// A mode not listed keeps the previous sprite. The pressed look is then taken from the
    /// config's tool mode rather than from the last click, so the button shows Pressed exactly
    /// while Select is the tool.
    /// </summary>
    private void UpdateIcon()
    {
        switch (_preferences.BelleMexConfig.SelectionMode)
        {
            case SelectionModeType.Default:
                _button.normalSprite = "select";
                break;

            case SelectionModeType.Color:
                _button.normalSprite = "select-by-color";
                break;

            case SelectionModeType.ColorNType:
                _button.normalSprite = "select-by-type-color";
                break;

            case SelectionModeType.Connected:
                _button.normalSprite = "select-by-connected";
                break;

            case SelectionModeType.Type:
                _button.normalSprite = "select-by-type";
                break;

            case SelectionModeType.Rotate:
                _button.normalSprite = "selectAndRotate";
                break;
        }

        if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            SetState(SBButtonColor.State.Normal, false);
        }
    }
    
    private void UpdateCursor()
    {
        if (MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    /// <summary>
    /// Runs for both selection-mode and tool-mode changes. Palettes are cleared only while Select
    /// is the tool, and Rotate mode then also starts the rotation tool; the icon and cursor are
    /// refreshed in every case.
    /// </summary>
    private void HandleOnChangedSelectionMode()
    {
        if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
        {
            _actionPaletteService.DestroyAllActionPalettes();

            if (_preferences.BelleMexConfig.SelectionMode == SelectionModeType.Rotate)
            {
                _actionPaletteService.ActivateRotationTool();
            }
        }
        
        UpdateIcon();
        UpdateCursor();
    }

    private void InitEventHandler()
    {
        _preferences.BelleMexConfig.onChangedSelectionMode += HandleOnChangedSelectionMode;
        _preferences.BelleMexConfig.onChangedToolMode += HandleOnChangedSelectionMode;
    }

    private void OnDestroy()
    {
        _preferences.BelleMexConfig.onChangedSelectionMode -= HandleOnChangedSelectionMode;
        _preferences.BelleMexConfig.onChangedToolMode -= HandleOnChangedSelectionMode;
    }

	private void Start()
	{
        InitEventHandler();

        UpdateIcon();
    }

    /// <summary>
    /// Only a show request does anything; every mode sends the same help link, and a mode not
    /// listed shows no tooltip.
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            switch (_preferences.BelleMexConfig.SelectionMode)
            {
                case SelectionModeType.Default:
                    _tooltipService.ShowTooltip("Select and move parts", KeyboardShortcutItemT.SelectMode_Default, _helpLink);
                    break;
                
                case SelectionModeType.Color:
                    _tooltipService.ShowTooltip("Select parts of same color", KeyboardShortcutItemT.SelectMode_Color, _helpLink);
                    break;
                
                case SelectionModeType.Type:
                    _tooltipService.ShowTooltip("Select parts of same type", KeyboardShortcutItemT.SelectMode_Type, _helpLink);
                    break;
                
                case SelectionModeType.ColorNType:
                    _tooltipService.ShowTooltip("Select parts of same type and color", KeyboardShortcutItemT.SelectMode_Color_Type, _helpLink);
                    break;
                
                case SelectionModeType.Connected:
                    _tooltipService.ShowTooltip("Select parts that are connected", KeyboardShortcutItemT.SelectMode_Connected, _helpLink);
                    break;
                
                case SelectionModeType.Rotate:
                    _tooltipService.ShowTooltip("Select parts and rotate", KeyboardShortcutItemT.SelectMode_Rotate, _helpLink);
                    break;
            }
        }
    }
}
