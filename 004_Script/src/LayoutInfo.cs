using System;

/// <summary>
/// Sizes and states of the side panels around the viewports, kept in the preferences as text. Each
/// change raises the event of what it changes.
/// </summary>
public class LayoutInfo
{
    /// <summary>
    /// Defaults used when no stored text is read.
    /// </summary>
    private int leftWidth = 300;
    private int rightWidth = 260;
    private int bottomHeight = 220;
    private bool isBuildingPalettePanelMinimized;
    private bool isRightPanelMinimized;
    private bool isCategoryPanelCollapsed;
    private bool isUseVerticalBuildingPalette;

    public Action onChangedBuildingPalettePanelSize;
    public Action onChangedRightPanelSize;
    public Action onBuildingPalettePanelExpandingStateChanged;
    public Action onBuildingPalettePanelStyleChanged;
    public Action onCategoryPanelCollapsingStateChanged;

    public LayoutInfo()
    {
    }

    /// <summary>
    /// Reads the text ToString writes; a malformed text throws.
    /// </summary>
    public LayoutInfo(string contents)
    {
        // Fields are in ToString's order. Fewer than seven items throws, and items past the
        // seventh are ignored.
        var items = contents.Split(',');
        leftWidth = int.Parse(items[0]);
        rightWidth = int.Parse(items[1]);
        bottomHeight = int.Parse(items[2]);
        // bool.Parse takes the "True" and "False" that ToString writes, in any case.
        isBuildingPalettePanelMinimized = bool.Parse(items[3]);
        isRightPanelMinimized = bool.Parse(items[4]);
        isCategoryPanelCollapsed = bool.Parse(items[5]);
        isUseVerticalBuildingPalette = bool.Parse(items[6]);
    }

    public int LeftWidth
    {
        get => leftWidth;
        // Setting the same value raises nothing. The left width and the bottom height share the
        // palette size event.
        set { if (leftWidth != value) { leftWidth = value; onChangedBuildingPalettePanelSize?.Invoke(); } }
    }

    public int BottomHeight
    {
        get => bottomHeight;
        set { if (bottomHeight != value) { bottomHeight = value; onChangedBuildingPalettePanelSize?.Invoke(); } }
    }

    public int RightWidth
    {
        get => rightWidth;
        set { if (rightWidth != value) { rightWidth = value; onChangedRightPanelSize?.Invoke(); } }
    }

    public bool IsBuildingPalettePanelMinimized
    {
        get => isBuildingPalettePanelMinimized;
        set
        {
            if (isBuildingPalettePanelMinimized == value) return;
            isBuildingPalettePanelMinimized = value;
            // Minimizing raises the state event first, then the size event, so size listeners also
            // hear of it.
            onBuildingPalettePanelExpandingStateChanged?.Invoke();
            onChangedBuildingPalettePanelSize?.Invoke();
        }
    }

    public bool IsRightPanelMinimized
    {
        get => isRightPanelMinimized;
        set { if (isRightPanelMinimized != value) { isRightPanelMinimized = value; onChangedRightPanelSize?.Invoke(); } }
    }

    public bool IsCategoryPanelCollapsed
    {
        get => isCategoryPanelCollapsed;
        set { if (isCategoryPanelCollapsed != value) { isCategoryPanelCollapsed = value; onCategoryPanelCollapsingStateChanged?.Invoke(); } }
    }

    public bool IsUseVerticalBuildingPalette
    {
        get => isUseVerticalBuildingPalette;
        set { if (isUseVerticalBuildingPalette != value) { isUseVerticalBuildingPalette = value; onBuildingPalettePanelStyleChanged?.Invoke(); } }
    }

    /// <summary>
    /// Raises the event with no stored change, so listeners re-read the current values.
    /// </summary>
    public void NotifyBottomPanelExpandingStateChanged() => onBuildingPalettePanelExpandingStateChanged?.Invoke();

    /// <summary>
    /// Raises the size event without a change, for a layout pass on demand.
    /// </summary>
    public void NotifyChangedBuildingPalettePanelSize() => onChangedBuildingPalettePanelSize?.Invoke();

    public override string ToString()
    {
        // With the defaults this writes "300,260,220,False,False,False,False".
        return string.Join(",", leftWidth, rightWidth, bottomHeight, isBuildingPalettePanelMinimized, isRightPanelMinimized,
            isCategoryPanelCollapsed, isUseVerticalBuildingPalette);
    }
}
