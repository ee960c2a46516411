/*
 * Shows a color-search popup for the building palette. Instantitate creates it, parents it under
 * an overlay panel, stores the caller's widget, and sizes and places the popup beside that widget.
 * Start then wires the search box, scroll view, favorite and content color lists, the
 * hide-unavailable toggle, and the preference, pointer, resize and keyboard events. Typing redraws
 * the scroll view with the keyword, and submitting or picking a tile in any list forwards the
 * color through onColorSelected and destroys the popup. OnDestroy detaches the static handlers and
 * clears Current.
 */
using Cysharp.Threading.Tasks;
using Script.Supports;
using UnityEngine;

public class ColorFinderForBuildingPalette : MonoBehaviour
{
    #region Fields

    public delegate void ColorTileDelegate(ColorTile colorTile);

    public delegate void VoidDelegate();

    /// <summary>
    /// Set by Instantitate to the instance it creates and set to null again by OnDestroy.
    /// </summary>
    public static ColorFinderForBuildingPalette Current;
    public ColorPaletteScrollViewPanel colorPaletteScrollView;

    public UIEventListener eventListerner_CPFilter;

    public SBButton hideUnavailableColorCheckButton;
    public BuildingPalette_ColorPalette_ContentColors m_ContentColors;

    public BuildingPalette_ColorPalette_MyFavoriteColors m_FavoriteColors;

    /// <summary>
    /// Last text read from the filter label; redrawColorTile passes it to the scroll view, and
    /// resetSearchKeyword sets it back to null.
    /// </summary>
    public string mLastKeyword;
    public ColorTileDelegate onColorSelected;

    public VoidDelegate onShowStateChanged;

    /// <summary>
    /// Widget the popup is anchored to; HandleHeightChanged and OnScreenResize both read its
    /// corners.
    /// </summary>
    private UIWidget parentWidget;
    public UIFlow uiFlow_mFlowLayout;

    public Transform tempTrForHide;
    public Transform TempTrForHide => tempTrForHide;

    #endregion

    #region Methods

    public static ColorFinderForBuildingPalette Instantitate(UIWidget widget)
    {
        var go = Instantiate(Resources.Load("ColorFinderForBuildingPalette")) as GameObject;

        var panel = GameObject.Find("PanelForOverlay");
        if (panel != null) go.transform.SetParent(panel.transform);

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        var script = go.GetComponent<ColorFinderForBuildingPalette>();
        // Must be assigned before HandleHeightChanged, which aligns the popup to this widget's
        // corners.
        script.parentWidget = widget;
        script.HandleHeightChanged();

        Current = script;

        return script;
    }

    private void resetSearchKeyword()
    {
        transform.Find("CP_Filter").GetComponent<CPFilter>().ResetText();

        mLastKeyword = null;
    }

    private void OnClickHideUnavailableColor()
    {
        // Switching on needs every brick's meta info, so while some is missing the async path
        // loads it with a progress box and toggles afterwards; switching off toggles at once.
        if(!Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette)
        {
            // 1.Load metadata of non-available brick
            if(!BLBrickMetaInfoManager.Instance.AllMetaInfoAreLoaded(out var loadedCount, out var totalCount))
            {
                LoadAvailableBricksInfoAndSwitchHideUnavailableModeAsync().Forget();
                return;
            }
        }

        Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette =
            !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }

    /// <summary>
    /// Polls the shared progress data once per frame until loading ends or the box is aborted or
    /// gone; the preference flips only if the box is still open and not aborted, so an abort leaves
    /// the setting unchanged.
    /// </summary>
    private async UniTask LoadAvailableBricksInfoAndSwitchHideUnavailableModeAsync()
    {
        await UniTask.Yield();    //이 Yield 가 없으면 창이 씹히면서 ProgressBox가 생성이 안됩니다..

        ProgressBox.Instance(true, true);
        await UniTask.NextFrame();

        var progressData = BLBrickMetaInfoManager.Instance.LoadAllMetaInfoProgressData;
        ProgressBox.current.setProgressInfo(0, progressData.Total, progressData.Text);

        while (BLBrickMetaInfoManager.Instance.IsLoadingAllMetaInfo && ProgressBox.current != null && !ProgressBox.current.IsAborted)
        {
            ProgressBox.current.setProgressInfo(progressData.ProgressValue, progressData.Total, progressData.Text);
            await UniTask.NextFrame();
        }

        // Checking for ProgressBox Aborted
        if (ProgressBox.current == null || ProgressBox.current.IsAborted)
            return;

        ProgressBox.current.Complete();
        Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette =
            !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }

    private void updateHideUnavailableColorCheckButton()
    {
        if(Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette)
            hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Pressed);
        else
            hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Normal);
    }

    private void OnColorSelected(ColorTile colorTile)
    {
        if (onColorSelected != null) onColorSelected(colorTile);

        // A selection closes the finder right after the callback runs.
        Destroy(gameObject);
    }

    private void OnChangeSearchText(GameObject label_go)
    {
        mLastKeyword = label_go.GetComponent<UILabel>().text;

        redrawColorTile();

        if (colorPaletteScrollView != null)
        {
            colorPaletteScrollView.resetScrollBarPosition();
        }
    }

    /// <summary>
    /// Auto-selects only when every color across all result lists has the same LDraw code; for
    /// example lists [21] and [21] select 21, while [21, 4] returns at the first mismatch and
    /// nothing is chosen.
    /// </summary>
    private void OnSubmitSearchText()
    {
        if (colorPaletteScrollView.lastSearchResult.Count == 0)
            return;

        int sameColorCode = int.MinValue;

        foreach (var kvp in colorPaletteScrollView.lastSearchResult)
        {
            var list = kvp.Value;

            foreach (StudioColor c in list)
            {
                if (sameColorCode == int.MinValue)
                {
                    sameColorCode = c.LDrawColorCode;
                }
                else
                {
                    if (sameColorCode != c.LDrawColorCode) return;
                }
            }
        }

        OnColorSelected(new ColorTile(sameColorCode));
    }

    private void redrawColorTile()
    {
        if (colorPaletteScrollView != null)
        {
            colorPaletteScrollView.drawColorTile(mLastKeyword);
            colorPaletteScrollView.resetScrollBarPosition();
        }
    }

    private void OnBrickSelectionChanged()
    {
        redrawColorTile();
    }

    private void getComponents()
    {
    }

    private void initEventHandler()
    {
        eventListerner_CPFilter.GetComponent<CPFilter>().OnSubmit += OnSubmitSearchText;
        eventListerner_CPFilter.onSubmit += OnChangeSearchText;

        colorPaletteScrollView.onColorSelected += OnColorSelected;

        EventDelegate.Add(hideUnavailableColorCheckButton.onClick, () => OnClickHideUnavailableColor());

        m_FavoriteColors.onColorSelected += OnColorSelected;
        m_FavoriteColors.onHeightChanged += HandleHeightChanged;

        m_ContentColors.onColorSelected += OnColorSelected;
        m_ContentColors.onHeightChanged += HandleHeightChanged;

        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += updateHideUnavailableColorCheckButton;

        UICamera.onPress += OnHandlePress;
        UICamera.onScreenResize += OnScreenResize;
    }

    /// <summary>
    /// Height is 270 plus the current heights of the favorites and content sections, so 120 and 300
    /// give 690; the popup is then shifted so its top-left corner (worldCorners[1]) meets the
    /// parent's top-right corner (worldCorners[2]).
    /// </summary>
    private void HandleHeightChanged()
    {
        UIWidget w = GetComponent<UIWidget>();

        w.height = 270 + m_FavoriteColors.Height + m_ContentColors.Height;

        var newPos = parentWidget.worldCorners[2];

        Vector3 adjustmentValue = newPos - w.worldCorners[1];
        var pos = w.transform.position + adjustmentValue;

        // Applied before the check so worldCorners[0], the bottom-left, reflects the move; a
        // bottom below y = -0.99 raises the popup by the gap, so a bottom at -1.20 lifts it by
        // 0.21.
        w.transform.position = pos;

        if (w.worldCorners[0].y < -0.99f)
        {
            pos.y += -0.99f - w.worldCorners[0].y;
        }

        w.transform.position = pos;

        // Re-lays out the flow after the size change.
        uiFlow_mFlowLayout.Reposition();
    }

    /// <summary>
    /// Runs for every key while the finder exists and marks it handled. The palette-opening
    /// shortcut closes the finder only when no text box has focus, so typing that key into the
    /// search box does not dismiss it.
    /// </summary>
    private void HandleKey(KeyCode keyCode)
    {
        KeyboardShortCutManager.IsKeyHandled = true;

        if (KeyboardShortCutManager.current.GetShortcutItem(keyCode) == KeyboardShortcutItemT.OpenBuildingPaletteColorPalette)
        {
            if (!KeyboardShortCutManager.IsFocusInTextBox())
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Start runs after Instantitate, so events are hooked after the first sizing; the check button
    /// is synced once here and later through the preference change event.
    /// </summary>
    private void Start()
    {
        getComponents();
        initEventHandler();
        updateHideUnavailableColorCheckButton();

        // ColorFinder의 Search Text Box에 자동으로 포커스 되도록...
        eventListerner_CPFilter.GetComponent<CPFilter>().SetFocus(true);

        KeyboardShortCutManager.onKey += HandleKey;
    }

    private void OnDestroy()
    {
        // Completes whatever progress box is current, such as one opened by the loading step.
        if (ProgressBox.current != null)
            ProgressBox.current.Complete();

        UICamera.onPress -= OnHandlePress;
        UICamera.onScreenResize -= OnScreenResize;
        Current = null;
        KeyboardShortCutManager.onKey -= HandleKey;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= updateHideUnavailableColorCheckButton;
    }

    /// <summary>
    /// A release on any object whose tag differs from the finder's closes it, so inside the popup
    /// only objects sharing its tag keep it open.
    /// </summary>
    private void OnHandlePress(GameObject obj, bool isPress)
    {
        if (!isPress && obj.tag != gameObject.tag) Destroy(gameObject);
    }

    /// <summary>
    /// Repeats the anchoring and bottom clamp of HandleHeightChanged without changing the height or
    /// re-laying out the flow.
    /// </summary>
    private void OnScreenResize()
    {
        UIWidget w = GetComponent<UIWidget>();

        var newPos = parentWidget.worldCorners[2];

        Vector3 adjustmentValue = newPos - w.worldCorners[1];
        var pos = w.transform.position + adjustmentValue;

        w.transform.position = pos;

        if (w.worldCorners[0].y < -0.99f)
        {
            pos.y += -0.99f - w.worldCorners[0].y;
        }

        w.transform.position = pos;
    }
    #endregion
}
