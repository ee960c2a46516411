/// <summary>
/// What a new palette is: its name and file, and the flags copied onto its root bucket.
/// </summary>
public class BrickPaletteInitializationData
{
    /// <summary>
    /// Only two sort orders exist; Default is the enum's zero value, so a new instance sorts by
    /// Default until the property is set.
    /// </summary>
    public enum BrickSortingT
    {
        Default,
        ByColor,
    }

    /// <summary>
    /// All properties are plain auto-properties with no checks: strings start null, Capacity zero
    /// and every flag false until the creator sets them.
    /// </summary>
    public string PaletteName { get; set; }
    public string PaletteFilePath { get; set; }
    public int Capacity { get; set; }
    public BrickSortingT BrickSortingType { get; set; }

    public bool EnableBrickColors { get; set; }
    public bool EnableBrickCounting { get; set; }
    public bool EnableGrouping { get; set; }

    public bool IsCategory { get; set; }
    public bool IsMetaCategory { get; set; }
    public bool IsAContestPalette { get; set; }
    public bool IsCustomPalette { get; set; }
    public bool IsForCustomBricks { get; set; }
    public bool IsTheMainPalette { get; set; }
    public bool IsMyCollectionPalette { get; set; }

    public bool ForceToIgnoreSorting { get; set; }
    public bool ForceToIgnoreDecorationFilter { get; set; }
    public bool ForceToSetLoaded { get; set; }
    public bool ForceToSetModified { get; set; }
}
