/*
 * Shows a toolbar button that opens a preferences window through the injected factory on each
 * click and hides itself on narrow screens.
 */
using UnityEngine;
using Zenject;
using Script.Services;

public class ToolBar_Settings : MonoBehaviour
{
    private ITooltipService _tooltipService;
    
    private PreferencesWindow_Factory _preferencesWindowFactory;

    /// <summary>
    /// Below 1066 pixels wide the button is deactivated. Its subscription stays in place while it
    /// is inactive, so a later widening reactivates it.
    /// </summary>
    private void OnHandleScreenSizeChanged()
    {
        if (Screen.width < 1066)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
    }

    private void OnClick()
    {
        _preferencesWindowFactory.Create();
    }

    private void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= OnHandleScreenSizeChanged;
    }

	/// <summary>
	/// The check runs once here so that the width at startup applies before any size-change event.
	/// </summary>
	private void Start()
	{
        Preferences.Instance.onScreenSizeChanged += OnHandleScreenSizeChanged;
        OnHandleScreenSizeChanged();
	}

    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            _tooltipService.ShowTooltip("Edit Studio preferences", KeyboardShortcutItemT.None, null);
        }
    }

    [Inject]
    public void Init(PreferencesWindow_Factory preferencesWindowFactory, ITooltipService tooltipService)
    {
        _preferencesWindowFactory = preferencesWindowFactory;
        _tooltipService = tooltipService;
    }
}
