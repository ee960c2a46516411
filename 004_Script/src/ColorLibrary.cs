/*
 * Builds and serves the color tables: Initialize reads a tab-separated main definition file from
 * the application folder, then a user custom-color file and a cached override file, and fills
 * dictionaries keyed by LDraw code, Studio id, BL id and LDD id before grouping palette colors
 * into sorted family lists. After that, the lookup methods translate between id schemes and return
 * Unity Colors in plain, disabled and instruction RGB or CMYK forms, filling caches lazily. Other
 * methods find the nearest solid color to an arbitrary Color by RGB, YUV or ColorUtils delta. Load
 * order matters: user custom rows only add keys not already taken, and the cached file rewrites
 * colors that are already loaded. The mapping dictionaries stay null until Initialize runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Object = System.Object;
using Random = System.Random;
using Script;
using Script.Services;
using Script.Supports;
using StudioPath = Script.Supports.StudioPath;
/// <summary>
/// Zenject calls Initialize after construction, which loads every table and builds the family
/// lists, and calls Dispose when the container is torn down, which clears the static Instance.
/// </summary>
public class ColorLibrary : IColorLibrary, IInitializable, IDisposable
{
    public Color ColorForCollision { get; } = new Color(0.5f, 0, 0, 0.1f);
    public Color DefaultDisableColor { get; } = new Color(1f, 1f, 1f, 0.1f);
    /// <summary>
    /// These edge colors have setters and can be replaced at run time; the get-only colors above
    /// keep the values set here for the life of the object.
    /// </summary>
    public Color DefaultEdgeColor { get; set; } = new Color(0.3f, 0.3f, 0.3f, 0.35f);
    public Color DefaultEdgeColorForBlack { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.35f);
    public Color DefaultDisableEdgeColor { get; set; } = new Color(0.15f, 0.15f, 0.15f, 0.35f);
    public Color DefaultTransparentEdgeColor { get; set; } = new Color(0.2f, 0.2f, 0.2f, 0f);
    public Color DefaultInsTransparentEdgeColor { get; set; } = new Color(0.2f, 0.2f, 0.2f, 0.4f);
    public Color Cyan { get; } = Color.cyan;
    public Color LightCyan { get; } = new Color(0.35f, 1f, 1f, 1f);
    public Color VeryLightCyan { get; } = new Color(0.35f, 1f, 1f, 0.3f);
    public Color Green { get; } = Color.green;
    public Color Red { get; } = Color.red;
    public Color White { get; } = Color.white;

    /// <summary>
    /// Path of the definition file in the cached application data directory; it is read last, so
    /// its rows rewrite colors that earlier files already registered.
    /// </summary>
    public string CachedCustomColorDefinitionFilePath { get; }

    /// <summary>
    /// Assigned in the constructor and set back to null in Dispose, so static callers see the most
    /// recently constructed object and get null after disposal.
    /// </summary>
    public static ColorLibrary Instance { get; private set; }
    /// <summary>
    /// GetBLColorIdFromLDrawId answers -1 for this code, and the RGB nearest-color search never
    /// returns it.
    /// </summary>
    public const int CurrentColorCode = 16;
    public const string CustomColorDefinitionFile = "CustomColorDefinition.txt";

    /// <summary>
    /// Built from the user's custom color folder and the shared file name; rows read from this file
    /// have 500000 added to their Studio and LDraw ids before they are stored.
    /// </summary>
    public readonly string CustomColorDefinitionPath;
    public readonly string CustomColorPath; //User's custom color folder
    public readonly string StudioAppFolderPath; //Studio application folder

    /// <summary>
    /// Used for the existence checks and line reads of the definition files; directory creation and
    /// file copying in LoadDefinitionFromCustomColorDefinitionPath go through System.IO directly
    /// instead.
    /// </summary>
    private IFileSystemService _fileSystemService;

    public ColorLibrary(
        StudioPath.CustomColorDirectory customColorPath,
        StudioPath.AppDirectory studioAppDirectoryPath,
        StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory,
        IFileSystemService fileSystemService)
    {
        // The constructor only derives paths and stores the service; no file is touched until
        // Initialize runs.
        StudioAppFolderPath = studioAppDirectoryPath.Path;
        CustomColorPath = customColorPath.Path;
        CustomColorDefinitionPath = Path.Combine(CustomColorPath, CustomColorDefinitionFile);
        CachedCustomColorDefinitionFilePath =
            Path.Combine(cachedApplicationDataDirectory.Path, CustomColorDefinitionFile);

        _fileSystemService = fileSystemService;
        Instance = this;
    }
    /// <summary>
    /// Set to true at the start of LoadColorDefinitionFromLocal, before the main file is checked,
    /// so it stays true even when that file is missing and the method returns false.
    /// </summary>
    public bool IsLoaded { get; private set; }
    public Color HyperLink => new Color(0.3f, 0.7f, 1f);
    /// <summary>
    /// Filled once by GenerateColorFamily: key All holds every palette color, and each family key
    /// holds the palette colors for which StudioColor.IsInColorFamily returns true.
    /// </summary>
    private Dictionary<StudioColor.ColorFamilyT, List<StudioColor>>
        m_colorFamilyDic = new Dictionary<StudioColor.ColorFamilyT, List<StudioColor>>();

    public Dictionary<StudioColor.ColorFamilyT, List<StudioColor>>
        ColorFamilyDic => m_colorFamilyDic;

    /// <summary>
    /// Mapping tables keyed by BL id, LDD id, LDraw code and Studio id. They are created only
    /// inside LoadColorDefinitionFromLocal, so they are null, and every lookup through them throws,
    /// until Initialize has run.
    /// </summary>
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromBL;
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDD;
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDraw;
    public Dictionary<int, ColorMappingInfo> m_colorMappingMapFromStudio;

    /// <summary>
    /// Maps an LDraw code to its display color with alpha. It is filled by the loaders and by
    /// GetLDrawColorCodeForCustomColor, and it is the source for the disabled colors and the
    /// fallback instruction colors.
    /// </summary>
    private Dictionary<int, Color> m_colorTableByCode = new Dictionary<int, Color>();
    /// <summary>
    /// Maps a lowercased hex string to the code handed out for it, so the same custom color always
    /// yields the same code.
    /// </summary>
    private Dictionary<string, int> m_CustomColorToCode = new Dictionary<string, int>();
    /// <summary>
    /// Lazy cache filled by GetDisableColorForLDrawCode; entries are never cleared, so a later
    /// color change does not reach a code that is already cached.
    /// </summary>
    private Dictionary<int, Color> m_disableColorTableByCode = new Dictionary<int, Color>();
    /// <summary>
    /// Lazy caches filled by GetInsColorForLDrawCode; both are cleared when the custom definitions
    /// are reloaded, so overridden values are recomputed.
    /// </summary>
    private Dictionary<int, Color> m_insCMYKColorTableByCode = new Dictionary<int, Color>();
    private Dictionary<int, Color> m_insColorTableByCode = new Dictionary<int, Color>();
    /// <summary>
    /// Maps an LDraw code to the full StudioColor record; GetStudioColorForLDrawCode falls back to
    /// key 0 of this table.
    /// </summary>
    private Dictionary<int, StudioColor> m_ldrawColorTableByCode = new Dictionary<int, StudioColor>();

    /// <summary>
    /// Unity's Matrix4x4 constructor takes columns, so MultiplyPoint yields Y = 0.299r + 0.587g +
    /// 0.114b, U = -0.14713r - 0.28886g + 0.436b and V = 0.615r - 0.51499g - 0.10001b, with the
    /// last row keeping w at 1. Pure white scaled by 255 gives Y of 255 and U and V of about 0.
    /// </summary>
    private Matrix4x4 yuvTransformMatrix = new Matrix4x4(new Vector4(0.299f, -0.14713f, 0.615f, 0),
        new Vector4(0.587f, -0.28886f, -0.51499f, 0),
        new Vector4(0.114f, 0.436f, -0.10001f, 0),
        new Vector4(0, 0, 0, 1));

    /// <summary>
    /// Converts an LDraw code to a BL id through the LDraw mapping table after checking two fixed
    /// special codes; codes missing from the table give 0.
    /// </summary>
    public int GetBLColorIdFromLDrawId(int ldrawColorCode)
    {
        if (ldrawColorCode == CurrentColorCode)
        {
            return -1; //Not included in BL's color list. -1 means "unknown", not white.
        }

        if (ldrawColorCode == 24)
        {
            return -2; //1-pixel-edge drawing only
        }

        ColorMappingInfo info;
        if (m_colorMappingMapFromLDraw.TryGetValue(ldrawColorCode, out info))
        {
            return info.blColorId;
        }

        // 0 marks a code with no BL mapping, which is distinct from the -1 and -2 special answers
        // above.
        return 0;
    }

    /// <summary>
    /// Gives an arbitrary hex color its own code on first request and registers it in the
    /// code-keyed tables, so later lookups by that code work like any defined color. The color does
    /// not enter the family lists, which are built at Initialize.
    /// </summary>
    public int GetLDrawColorCodeForCustomColor(string rgbValue)
    {
        int code = 0;
        // The key is lowercased, so "FF0000" and "ff0000" share one code; the stored ColorName
        // keeps the caller's original spelling.
        string colKey = rgbValue.ToLower();

        if (!m_CustomColorToCode.TryGetValue(colKey, out code))
        {
            // Post-decrement: the current value of the shared static counter becomes this color's
            // code, and the counter moves one lower for the next new color. For example, a counter
            // at N gives N and leaves N - 1.
            code = StudioColor.CustomColor--;

            StudioColor c = new StudioColor();
            c.setRGBByHexString(rgbValue, false);
            // Custom colors are registered fully opaque and in the Solid Colors category, so the
            // nearest-color searches can pick them.
            c.Alpha = 1;
            c.LDrawColorCode = code;
            c.ColorName = rgbValue;
            c.CategoryName = "Solid Colors";
            m_CustomColorToCode.Add(colKey, code);
            m_ldrawColorTableByCode.Add(code, c);
            m_colorTableByCode.Add(c.LDrawColorCode,
                new Color(c.RGBValue[0], c.RGBValue[1], c.RGBValue[2], c.Alpha));
        }

        return code;
    }

    /// <summary>
    /// Reverse lookup from BL id to LDraw code; -1 means the id has no mapping.
    /// </summary>
    public int GetLDrawColorCodeFromBLId(int blColorId)
    {
        ColorMappingInfo info;
        if (m_colorMappingMapFromBL.TryGetValue(blColorId, out info))
        {
            return info.ldrawColorCode;
        }

        return -1;
    }

    /// <summary>
    /// Same reverse lookup for LDD ids, also returning -1 when the id is absent.
    /// </summary>
    public int GetLDrawColorCodeFromLDDId(int lddColorId)
    {
        ColorMappingInfo info;
        if (m_colorMappingMapFromLDD.TryGetValue(lddColorId, out info))
        {
            return info.ldrawColorCode;
        }

        return -1;
    }

    /// <summary>
    /// Maps a category name to its fixed index. Matching is exact and case-sensitive, and any other
    /// name returns 100, which every loader uses to drop the row.
    /// </summary>
    public int IndexOfCategoryName(string name)
    {
        if (name.Equals("Solid Colors"))
        {
            return 0;
        }
        else if (name.Equals("Transparent Colors"))
        {
            return 1;
        }
        else if (name.Equals("Chrome Colors"))
        {
            return 2;
        }
        else if (name.Equals("Pearl Colors"))
        {
            return 3;
        }
        else if (name.Equals("Metallic Colors"))
        {
            return 4;
        }
        else if (name.Equals("Milky Colors"))
        {
            return 5;
        }
        else if (name.Equals("Glitter Colors"))
        {
            return 6;
        }
        else if (name.Equals("Speckle Colors"))
        {
            return 7;
        }
        else if (name.Equals("Rubber Colors"))
        {
            return 8;
        }
        else if (name.Equals("Satin Colors"))
        {
            return 9;
        }

        return 100;
    }

    /// <summary>
    /// Uses the same names as IndexOfCategoryName but orders them for display: Satin Colors moves
    /// to 4, and Metallic through Rubber each shift up by one, so Metallic is 4 above and 5 here.
    /// Unknown names still get 100 and sort last.
    /// </summary>
    public int IndexOfCategoryNameForSort(string name)
    {
        if (name.Equals("Solid Colors"))
        {
            return 0;
        }
        else if (name.Equals("Transparent Colors"))
        {
            return 1;
        }
        else if (name.Equals("Chrome Colors"))
        {
            return 2;
        }
        else if (name.Equals("Pearl Colors"))
        {
            return 3;
        }
        else if (name.Equals("Metallic Colors"))
        {
            return 5;
        }
        else if (name.Equals("Milky Colors"))
        {
            return 6;
        }
        else if (name.Equals("Glitter Colors"))
        {
            return 7;
        }
        else if (name.Equals("Speckle Colors"))
        {
            return 8;
        }
        else if (name.Equals("Rubber Colors"))
        {
            return 9;
        }
        else if (name.Equals("Satin Colors"))
        {
            return 4;
        }

        return 100;
    }

    /// <summary>
    /// Returns the display color of one fixed LDraw code per hue family. Neutral, All and any other
    /// value give Color.clear, and a code missing from the table gives black through
    /// GetColorForLDrawCode.
    /// </summary>
    public Color GetColorForFamily(StudioColor.ColorFamilyT type)
    {
        switch (type)
        {
            case StudioColor.ColorFamilyT.Magenta:
                return GetColorForLDrawCode(26);
            case StudioColor.ColorFamilyT.Red:
                return GetColorForLDrawCode(4);
            case StudioColor.ColorFamilyT.Orange:
                return GetColorForLDrawCode(25);
            case StudioColor.ColorFamilyT.Yellow:
                return GetColorForLDrawCode(14);
            case StudioColor.ColorFamilyT.Green:
                return GetColorForLDrawCode(2);
            case StudioColor.ColorFamilyT.Cyan:
                return GetColorForLDrawCode(322);
            case StudioColor.ColorFamilyT.Blue:
                return GetColorForLDrawCode(1);
            case StudioColor.ColorFamilyT.Violet:
                return GetColorForLDrawCode(85);
            default:
                return Color.clear;
        }
    }

    /// <summary>
    /// Builds the family lists from the palette colors in m_ldrawColorTableByCode. It uses Add on
    /// the dictionary, so it must run once per instance after loading; a second call would throw on
    /// the existing keys.
    /// </summary>
    private void GenerateColorFamily()
    {
        List<StudioColor.ColorFamilyT> famililyList = new List<StudioColor.ColorFamilyT>();
        famililyList.Add(StudioColor.ColorFamilyT.Neutral);
        famililyList.Add(StudioColor.ColorFamilyT.Magenta);
        famililyList.Add(StudioColor.ColorFamilyT.Red);
        famililyList.Add(StudioColor.ColorFamilyT.Orange);
        famililyList.Add(StudioColor.ColorFamilyT.Yellow);
        famililyList.Add(StudioColor.ColorFamilyT.Green);
        famililyList.Add(StudioColor.ColorFamilyT.Cyan);
        famililyList.Add(StudioColor.ColorFamilyT.Blue);
        famililyList.Add(StudioColor.ColorFamilyT.Violet);

        List<StudioColor> colorList = new List<StudioColor>();
        // Only entries with IsShowOnColorPalette go into the lists; hidden rows can still be
        // looked up by code but never appear on the palette.
        foreach (StudioColor c in m_ldrawColorTableByCode.Values)
        {
            if (!c.IsShowOnColorPalette)
            {
                continue;
            }

            colorList.Add(c);
        }

        // The All list is ordered by display category index, then colors without a category
        // nickname before those with one, then nickname alphabetically, then CategoryIndex, then
        // name. For example, a Satin color (4) sorts before a Metallic one (5).
        colorList.Sort((x, y) =>
        {
            int ret;
            var category = IndexOfCategoryNameForSort(x.CategoryName) - IndexOfCategoryNameForSort(y.CategoryName);
            if (category < 0)
            {
                return -1;
            }
            else if (category > 0)
            {
                return 1;
            }

            // This block runs only when at least one side has a nickname; if both are empty, the
            // comparison falls through to the index check.
            if (!String.IsNullOrEmpty(x.CategoryNickName) || !String.IsNullOrEmpty(y.CategoryNickName))
            {
                if (String.IsNullOrEmpty(x.CategoryNickName))
                {
                    return -1;
                }
                else if (String.IsNullOrEmpty(y.CategoryNickName))
                {
                    return 1;
                }

                ret = x.CategoryNickName.CompareTo(y.CategoryNickName);
                if (ret != 0)
                {
                    return ret;
                }
            }

            ret = x.CategoryIndex - y.CategoryIndex;
            if (ret != 0)
            {
                return ret;
            }

            return x.ColorName.CompareTo(y.ColorName);
        });

        m_colorFamilyDic.Add(StudioColor.ColorFamilyT.All, colorList);

        // Each family gets its own list from a fresh scan, so one color can appear in several
        // family lists as well as in All.
        foreach (StudioColor.ColorFamilyT family in famililyList)
        {
            colorList = new List<StudioColor>();
            m_colorFamilyDic.Add(family, colorList);

            foreach (StudioColor c in m_ldrawColorTableByCode.Values)
            {
                if (!c.IsShowOnColorPalette)
                {
                    continue;
                }

                if (c.IsInColorFamily(family))
                {
                    colorList.Add(c);
                }
            }

            // Family lists use the same category and nickname keys as All, but end with Brightness
            // (lowest first) instead of index and name. Equal brightness counts as a tie, and
            // List.Sort keeps no defined order for ties.
            colorList.Sort((x, y) =>
            {
                var category = IndexOfCategoryNameForSort(x.CategoryName) - IndexOfCategoryNameForSort(y.CategoryName);
                if (category < 0)
                {
                    return -1;
                }
                else if (category > 0)
                {
                    return 1;
                }

                if (!String.IsNullOrEmpty(x.CategoryNickName) || !String.IsNullOrEmpty(y.CategoryNickName))
                {
                    if (String.IsNullOrEmpty(x.CategoryNickName))
                    {
                        return -1;
                    }
                    else if (String.IsNullOrEmpty(y.CategoryNickName))
                    {
                        return 1;
                    }

                    category = x.CategoryNickName.CompareTo(y.CategoryNickName);
                    if (category != 0)
                    {
                        return category;
                    }
                }

                float primaryBrightness = x.Brightness;
                float secondaryBrightness = y.Brightness;
                if (primaryBrightness == secondaryBrightness)
                {
                    return 0;
                }
                else if (primaryBrightness > secondaryBrightness)
                {
                    return 1;
                }

                return -1;
            });
        }
    }

    /// <summary>
    /// Reads the main tab-separated definition file, registers each usable row in the mapping and
    /// color tables, then applies the user and cached custom files. Returns false only when the
    /// main file is missing, in which case the custom files are not read either.
    /// </summary>
    bool LoadColorDefinitionFromLocal()
    {
        IsLoaded = true;

        // Fresh mapping tables are created on each call, while the color tables are kept as they
        // are.
        m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();

        string colorDefinitionPath = Path.Combine(StudioAppFolderPath, "data/StudioColorDefinition.txt"); //This file is outside of Assets folder
        if (!_fileSystemService.FileExists(colorDefinitionPath))
        {
            return false;
        }

        var lines = _fileSystemService.ReadAllLines(colorDefinitionPath);

        // Row 0 is a header and is skipped, as are blank or whitespace-only lines.
        for (int i = 1; i < lines.Length; i++)
        {
            var otherColorRGB = "";
            var otherColorCMYK = "";

            var line = lines[i].Trim();
            if (String.IsNullOrEmpty(line))
            {
                continue;
            }

            // Columns are tab-separated in the order listed below. A row with fewer than 13
            // columns or a non-numeric id throws, and the catch at the end of the loop logs it and
            // moves on to the next row.
            var split = line.Split('\t');
            try
            {
                /*
                Studio color id,
                PriviNex color id,
                Studio color id for LDraw,
                Studio color id for LDD,
                Studio color name,
                PriviNex color name,
                LDraw color name,
                LDD color name,
                rgb color value in hex,
                alpha,
                studio color category,
                group order for color picker in Studio,
                ignore v2.9
                other color RGB
                other color CMYK
                */
                var studioColorId = int.Parse(split[0]);
                // Empty BL and LDD columns become 0, which later means no mapping and keeps the
                // row out of those reverse tables.
                int blColorId;
                if (String.IsNullOrEmpty(split[1]))
                {
                    blColorId = 0;
                }
                else
                {
                    blColorId = int.Parse(split[1]);
                }

                var ldrawColorId = int.Parse(split[2]);
                int lddColorCode;
                if (!String.IsNullOrEmpty(split[3]))
                {
                    lddColorCode = int.Parse(split[3]);
                }
                else
                {
                    lddColorCode = 0;
                }

                var studioColorName = split[4];
                var blColorName = split[5];
                var ldrawColorName = split[6];
                var lddColorName = split[7];
                var hexStr = split[8];
                var alpha = float.Parse(split[9]);
                var category = split[10];
                var colorOrder = int.Parse(split[11]);
                // Column 12 holds either "o" or a comma-separated list of options; it is
                // lowercased, so matching is case-insensitive.
                var isShowTolist = split[12].ToLower();
                // Columns 13 and 14 are optional; when they are absent, the second RGB and CMYK
                // setters are not called for this row.
                if (split.Length > 13)
                {
                    otherColorRGB = split[13].ToLower();
                }

                if (split.Length > 14)
                {
                    otherColorCMYK = split[14].ToLower();
                }

                // info collects the ids in each scheme for the mapping tables; color is the record
                // stored in m_ldrawColorTableByCode.
                ColorMappingInfo info = new ColorMappingInfo();
                info.blColorId = blColorId;
                info.blColorName = blColorName;
                info.ldrawColorCode = ldrawColorId;
                info.ldrawColorName = ldrawColorName;
                info.lddColorCode = lddColorCode;
                info.lddColorName = lddColorName;

                StudioColor color = new StudioColor();
                color.ColorCode = studioColorId;
                color.BLColorID = blColorId;
                color.LDrawColorCode = ldrawColorId;
                color.LDDColorCode = lddColorCode;
                color.ColorName = studioColorName;
                color.setRGBByHexString(hexStr, false);
                color.Alpha = alpha;
                color.CategoryName = category;
                color.ColorGroupIndex = colorOrder;

                if (!String.IsNullOrEmpty(otherColorRGB))
                {
                    color.setRGBByHexString(otherColorRGB, true);
                }

                if (!String.IsNullOrEmpty(otherColorCMYK))
                {
                    color.setCMYKByString(otherColorCMYK);
                }

                // The row is fully parsed before this check, so a malformed number still lands in
                // the catch even when the category is unknown.
                if (IndexOfCategoryName(category) == 100)
                {
                    continue;
                }

                // Rows with a negative Studio id are kept for lookups but hidden from the palette.
                if (studioColorId >= 0)
                {
                    color.IsShowOnColorPalette = true;
                }
                else
                {
                    color.IsShowOnColorPalette = false;
                }

                // An "o" row is registered everywhere: the LDraw and Studio maps, both color
                // tables, and the BL and LDD maps when those ids are nonzero. These use Add, so a
                // duplicate LDraw, BL or LDD key throws, and the rest of that row is not stored.
                if (isShowTolist.Equals("o"))
                {
                    m_colorMappingMapFromLDraw.Add(ldrawColorId, info);
                    if (blColorId != 0)
                    {
                        m_colorMappingMapFromBL.Add(blColorId, info);
                    }

                    if (lddColorCode != 0)
                    {
                        m_colorMappingMapFromLDD.Add(lddColorCode, info);
                    }

                    // The Studio map uses the indexer, so a later row with the same Studio id
                    // replaces the earlier mapping instead of throwing.
                    m_colorMappingMapFromStudio[studioColorId] = info;

                    m_ldrawColorTableByCode.Add(color.LDrawColorCode, color);
                    m_colorTableByCode.Add(color.LDrawColorCode,
                        new Color(color.RGBValue[0], color.RGBValue[1], color.RGBValue[2], color.Alpha));
                }
                else
                {
                    // Unrecognized options are ignored. For example, "to_bl,ignore" keeps the row
                    // in the LDraw, Studio and color tables, skips the BL table, still adds a
                    // nonzero LDD id, and hides the row from the palette.
                    String[] splitIsShowOtherList = isShowTolist.Split(',');
                    var isImportAvailable_BL = false;
                    var isImportAvailable_LDComplete = false;
                    var isExportAvailable_BL = false;
                    var isExportAvailable_LDComplete = false;
                    var isIgnore = false;
                    for (int j = 0; j < splitIsShowOtherList.Length; j++)
                    {
                        var option = splitIsShowOtherList[j];
                        if (option == "from_lego")
                        {
                            isImportAvailable_LDComplete = true;
                        }
                        else if (option == "from_bl")
                        {
                            isImportAvailable_BL = true;
                        }
                        else if (option == "to_lego")
                        {
                            isExportAvailable_LDComplete = true;
                        }
                        else if (option == "to_bl")
                        {
                            isExportAvailable_BL = true;
                        }
                        else if (option == "ignore")
                        {
                            isIgnore = true;
                        }
                    }

                    // ignore can only hide a row; a row already hidden by a negative Studio id
                    // stays hidden.
                    if (color.IsShowOnColorPalette)
                    {
                        color.IsShowOnColorPalette = !isIgnore;
                    }

                    // Either import option keeps the row out of the LDraw, Studio and color
                    // tables, so its code cannot be drawn or picked, although its BL or LDD id may
                    // still map to it.
                    if (!isImportAvailable_BL && !isImportAvailable_LDComplete)
                    {
                        m_colorMappingMapFromLDraw.Add(ldrawColorId, info);

                        // Unlike in the "o" branch, the first row for a Studio id wins here.
                        if (!m_colorMappingMapFromStudio.ContainsKey(studioColorId))
                        {
                            m_colorMappingMapFromStudio.Add(studioColorId, info);
                        }

                        m_ldrawColorTableByCode.Add(color.LDrawColorCode, color);
                        m_colorTableByCode.Add(color.LDrawColorCode,
                            new Color(color.RGBValue[0], color.RGBValue[1], color.RGBValue[2], color.Alpha));
                    }

                    // to_bl keeps the BL id out of its reverse table, and to_lego does the same
                    // for the LDD id.
                    if (blColorId != 0 && !isExportAvailable_BL)
                    {
                        m_colorMappingMapFromBL.Add(blColorId, info);
                    }

                    if (lddColorCode != 0 && !isExportAvailable_LDComplete)
                    {
                        m_colorMappingMapFromLDD.Add(lddColorCode, info);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, with the exception followed by the offending line.
                Debug.Log(ex);
                Debug.Log(line);
            }
        }

        // A failure in the custom files is logged and does not change the return value, so the
        // main definitions stay usable.
        try
        {
            LoadCustomColorDefinitionFromUserLocalPaths();
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            Debug.Log(ex.StackTrace);
        }

        return true;
    }

    /// <summary>
    /// Applies the user custom file first, then the cached definition file, which adjusts colors
    /// already loaded and may add Studio mappings. Returns true on every path, including missing
    /// files and logged exceptions.
    /// </summary>
    public bool LoadCustomColorDefinitionFromUserLocalPaths()
    {
        try
        {
            LoadDefinitionFromCustomColorDefinitionPath();

            // Instruction caches are dropped after the user file and before the overrides, so the
            // next GetInsColorForLDrawCode call rebuilds from current values.
            m_insCMYKColorTableByCode.Clear();
            m_insColorTableByCode.Clear();

            // CustomColorDefinition.txt present in Studio App Data Path need to override previous color definition
            if (!_fileSystemService.FileExists(CachedCustomColorDefinitionFilePath))
            {
                return true; //It is OK if custom color definition txt file doesn't exist
            }

            // Same column layout as the main file but without the 500000 shift, so these rows
            // address the main table's codes directly.
            var lines = _fileSystemService.ReadAllLines(CachedCustomColorDefinitionFilePath);


            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (String.IsNullOrEmpty(line))
                {
                    continue;
                }

                var split = line.Split('\t');
                try
                {
                    /*
                    Studio color id,
                    PriviNex color id,
                    Studio color id for LDraw,
                    Studio color id for LDD,
                    Studio color name,
                    PriviNex color name,
                    LDraw color name,
                    LDD color name,
                    rgb color value in hex,
                    alpha,
                    studio color category,
                    group order for color picker in Studio,
                    ignore v2.9
                    other color RGB
                    other color CMYK
                    */
                    var studioColorId = int.Parse(split[0]);
                    // TryParse turns an empty or non-numeric BL or LDD column into 0 instead of
                    // throwing, unlike the other two loaders.
                    if (!int.TryParse(split[1], out var blColorId))
                    {
                        blColorId = 0;
                    }

                    var ldrawColorId = int.Parse(split[2]);
                    if (!int.TryParse(split[3], out var lddColorCode))
                    {
                        lddColorCode = 0;
                    }

                    var studioColorName = split[4];
                    var blColorName = split[5];
                    var ldrawColorName = split[6];
                    var lddColorName = split[7];
                    var hexStr = split[8];
                    var alpha = float.Parse(split[9]);
                    var category = split[10];
                    var colorOrder = int.Parse(split[11]);
                    var isShowTolist = split[12].ToLower();
                    var otherColorRGB = split.Length > 13 ? split[13].ToLower() : String.Empty;
                    var otherColorCMYK = split.Length > 14 ? split[14].ToLower() : String.Empty;

                    ColorMappingInfo info = new ColorMappingInfo();
                    info.blColorId = blColorId;
                    info.blColorName = blColorName;
                    info.ldrawColorCode = ldrawColorId;
                    info.ldrawColorName = ldrawColorName;
                    info.lddColorCode = lddColorCode;
                    info.lddColorName = lddColorName;

                    StudioColor color = new StudioColor();
                    color.ColorCode = studioColorId;
                    color.BLColorID = blColorId;
                    color.LDrawColorCode = ldrawColorId;
                    color.LDDColorCode = lddColorCode;

                    // An existing entry keeps its name; the row's own name is used only for a code
                    // that is not loaded yet.
                    if (m_ldrawColorTableByCode.ContainsKey(color.LDrawColorCode))
                    {
                        studioColorName = m_ldrawColorTableByCode[color.LDrawColorCode].ColorName;
                    }

                    color.ColorName = studioColorName;
                    color.setRGBByHexString(hexStr, false);
                    color.Alpha = alpha;
                    color.CategoryName = category;
                    color.ColorGroupIndex = colorOrder;

                    if (!String.IsNullOrEmpty(otherColorRGB))
                    {
                        color.setRGBByHexString(otherColorRGB, true);
                    }

                    if (!String.IsNullOrEmpty(otherColorCMYK))
                    {
                        color.setCMYKByString(otherColorCMYK);
                    }

                    if (IndexOfCategoryName(category) == 100)
                    {
                        continue;
                    }

                    // Only "o" rows have any effect in this file; rows with an option list are
                    // parsed and then dropped.
                    if (isShowTolist.Equals("o"))
                    {
                        if (studioColorId >= 0)
                        {
                            color.IsShowOnColorPalette = true;
                        }
                        else
                        {
                            color.IsShowOnColorPalette = false;
                        }

                        // For a known Studio id, the fields of the stored mapping are overwritten
                        // only when the row's LDraw code is also loaded; an unknown Studio id gets
                        // the row's mapping added.
                        if (m_colorMappingMapFromStudio.ContainsKey(studioColorId))
                        {
                            if (m_ldrawColorTableByCode.ContainsKey(ldrawColorId))
                            {
                                ColorMappingInfo currentInfo = m_colorMappingMapFromStudio[studioColorId];
                                currentInfo.blColorId = info.blColorId;
                                currentInfo.blColorName = info.blColorName;
                                currentInfo.lddColorCode = info.lddColorCode;
                                currentInfo.lddColorName = info.lddColorName;
                                currentInfo.ldrawColorCode = info.ldrawColorCode;
                                currentInfo.ldrawColorName = info.ldrawColorName;
                            }
                        }
                        else
                        {
                            m_colorMappingMapFromStudio[studioColorId] = info;
                        }

                        // The existing StudioColor record is updated in place, RGB and alpha
                        // first, then the optional second RGB and CMYK. A code that is not loaded
                        // yet is not added by this file.
                        if (m_ldrawColorTableByCode.ContainsKey(ldrawColorId))
                        {
                            StudioColor currentColor = m_ldrawColorTableByCode[ldrawColorId];
                            currentColor.setRGBByHexString(hexStr, false);
                            currentColor.Alpha = alpha;
                            if (!String.IsNullOrEmpty(otherColorRGB))
                            {
                                currentColor.setRGBByHexString(otherColorRGB, true);
                            }

                            if (!String.IsNullOrEmpty(otherColorCMYK))
                            {
                                currentColor.setCMYKByString(otherColorCMYK);
                            }
                        }

                        // The display color is replaced only for a code already present, using
                        // this row's RGB and alpha.
                        if (m_colorTableByCode.ContainsKey(ldrawColorId))
                        {
                            m_colorTableByCode[color.LDrawColorCode] =
                                new Color(color.RGBValue[0], color.RGBValue[1], color.RGBValue[2], color.Alpha);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex);
                    Debug.Log(line);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        return true;
    }

    /// <summary>
    /// When the user's custom color folder does not exist, seeds it from the application's
    /// data/CustomColors folder. Then loads the user definition file into the tables, with Studio
    /// and LDraw ids shifted by 500000.
    /// </summary>
    private bool LoadDefinitionFromCustomColorDefinitionPath()
    {
        // Seeding runs only when the folder is absent, so once it exists, deleted files are not
        // restored. Any failure while creating or copying is logged, and loading continues.
        if (!Directory.Exists(CustomColorPath))
        {
            string destinationDirName = CustomColorPath;
            try
            {
                System.IO.Directory.CreateDirectory(destinationDirName);
                var originalCustomTxtPaths =
                    System.IO.Directory.GetFiles(StudioAppFolderPath + "/data/CustomColors/");
                foreach (var txtPath in originalCustomTxtPaths)
                {
                    var destPath = Path.Combine(destinationDirName, Path.GetFileName(txtPath));
                    // File.Copy is called without overwrite; the folder was just created, so the
                    // targets do not exist yet.
                    File.Copy(txtPath, destPath);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        if (!_fileSystemService.FileExists(CustomColorDefinitionPath))
        {
            return true; //It is OK if custom color definition txt file doesn't exist
        }

        var lines = _fileSystemService.ReadAllLines(CustomColorDefinitionPath);

        var otherColorRGB = "";
        var otherColorCMYK = "";
        var colorCategory = "";

        for (int i = 1; i < lines.Length; i++)
        {
            otherColorRGB = "";
            otherColorCMYK = "";

            var line = lines[i].Trim();
            if (String.IsNullOrEmpty(line))
            {
                continue;
            }

            var split = line.Split('\t');
            try
            {
                /*
                Studio color id,
                PriviNex color id,
                Studio color id for LDraw,
                Studio color id for LDD,
                Studio color name,
                PriviNex color name,
                LDraw color name,
                LDD color name,
                rgb color value in hex,
                alpha,
                studio color category,
                group order for color picker in Studio,
                ignore v2.9
                other color RGB
                other color CMYK
                */
                var studioColorId = int.Parse(split[0]) + 500000;
                int blColorId;
                if (String.IsNullOrEmpty(split[1]))
                {
                    blColorId = 0;
                }
                else
                {
                    blColorId = int.Parse(split[1]);
                }

                // Both the Studio id and the LDraw id get 500000 added, so a row with LDraw id 3
                // is stored under 500003; BL and LDD ids are kept as written.
                var ldrawColorId = int.Parse(split[2]) + 500000;
                int lddColorCode;
                if (!String.IsNullOrEmpty(split[3]))
                {
                    lddColorCode = int.Parse(split[3]);
                }
                else
                {
                    lddColorCode = 0;
                }

                var studioColorName = split[4];
                var blColorName = split[5];
                var ldrawColorName = split[6];
                var lddColorName = split[7];
                var hexStr = split[8];
                var alpha = float.Parse(split[9]);
                var category = split[10];
                var colorOrder = int.Parse(split[11]);
                var isShowTolist = split[12].ToLower();

                if (split.Length > 13)
                {
                    otherColorRGB = split[13].ToLower();
                }

                if (split.Length > 14)
                {
                    otherColorCMYK = split[14].ToLower();
                }

                // Column 15 gives the category nickname, which GenerateColorFamily uses as the
                // second sort key.
                if (split.Length > 15)
                {
                    colorCategory = split[15];
                }

                ColorMappingInfo info = new ColorMappingInfo();
                info.blColorId = blColorId;
                info.blColorName = blColorName;
                info.ldrawColorCode = ldrawColorId;
                info.ldrawColorName = ldrawColorName;
                info.lddColorCode = lddColorCode;
                info.lddColorName = lddColorName;

                StudioColor color = new StudioColor();
                color.ColorCode = studioColorId;
                color.BLColorID = blColorId;
                color.LDrawColorCode = ldrawColorId;
                color.LDDColorCode = lddColorCode;
                color.ColorName = studioColorName;
                color.setRGBByHexString(hexStr, false);
                color.Alpha = alpha;
                color.CategoryName = category;
                color.ColorGroupIndex = colorOrder;

                if (!String.IsNullOrEmpty(otherColorRGB))
                {
                    color.setRGBByHexString(otherColorRGB, true);
                }

                if (!String.IsNullOrEmpty(otherColorCMYK))
                {
                    color.setCMYKByString(otherColorCMYK);
                }

                if (IndexOfCategoryName(category) == 100)
                {
                    continue;
                }

                if (studioColorId >= 0)
                {
                    color.IsShowOnColorPalette = true;
                }
                else
                {
                    color.IsShowOnColorPalette = false;
                }

                // Every row kept from this file is flagged as custom and carries the nickname.
                color.CategoryNickName = colorCategory;
                color.IsCustomColor = true;

                // Every insert from this file is guarded by ContainsKey, so an existing entry
                // always wins, and a later row with the same key leaves it in place instead of
                // throwing.
                if (isShowTolist.Equals("o"))
                {
                    if (!m_colorMappingMapFromLDraw.ContainsKey(ldrawColorId))
                    {
                        m_colorMappingMapFromLDraw.Add(ldrawColorId, info);
                    }

                    if (!m_colorMappingMapFromBL.ContainsKey(blColorId))
                    {
                        m_colorMappingMapFromBL.Add(blColorId, info);
                    }

                    if (lddColorCode != 0)
                    {
                        if (!m_colorMappingMapFromLDD.ContainsKey(lddColorCode))
                        {
                            m_colorMappingMapFromLDD.Add(lddColorCode, info);
                        }
                    }

                    if (!m_colorMappingMapFromStudio.ContainsKey(studioColorId))
                    {
                        m_colorMappingMapFromStudio.Add(studioColorId, info);
                    }

                    if (!m_ldrawColorTableByCode.ContainsKey(color.LDrawColorCode))
                    {
                        m_ldrawColorTableByCode.Add(color.LDrawColorCode, color);
                    }

                    if (!m_colorTableByCode.ContainsKey(color.LDrawColorCode))
                    {
                        m_colorTableByCode.Add(color.LDrawColorCode,
                            new Color(color.RGBValue[0], color.RGBValue[1], color.RGBValue[2], color.Alpha));
                    }
                }
                else
                {
                    // Options are handled as in LoadColorDefinitionFromLocal, only with the
                    // ContainsKey guards.
                    String[] splitIsShowOtherList = isShowTolist.Split(',');
                    var isImportAvailable_BL = false;
                    var isImportAvailable_LDComplete = false;
                    var isExportAvailable_BL = false;
                    var isExportAvailable_LDComplete = false;
                    var isIgnore = false;
                    for (int j = 0; j < splitIsShowOtherList.Length; j++)
                    {
                        var option = splitIsShowOtherList[j];
                        if (option == "from_lego")
                        {
                            isImportAvailable_LDComplete = true;
                        }
                        else if (option == "from_bl")
                        {
                            isImportAvailable_BL = true;
                        }
                        else if (option == "to_lego")
                        {
                            isExportAvailable_LDComplete = true;
                        }
                        else if (option == "to_bl")
                        {
                            isExportAvailable_BL = true;
                        }
                        else if (option == "ignore")
                        {
                            isIgnore = true;
                        }
                    }

                    if (color.IsShowOnColorPalette)
                    {
                        color.IsShowOnColorPalette = !isIgnore;
                    }

                    if (!isImportAvailable_BL && !isImportAvailable_LDComplete)
                    {
                        if (!m_colorMappingMapFromLDraw.ContainsKey(ldrawColorId))
                        {
                            m_colorMappingMapFromLDraw.Add(ldrawColorId, info);
                        }

                        if (!m_colorMappingMapFromStudio.ContainsKey(studioColorId))
                        {
                            m_colorMappingMapFromStudio.Add(studioColorId, info);
                        }

                        if (!m_ldrawColorTableByCode.ContainsKey(color.LDrawColorCode))
                        {
                            m_ldrawColorTableByCode.Add(color.LDrawColorCode, color);
                        }

                        if (!m_colorTableByCode.ContainsKey(color.LDrawColorCode))
                        {
                            m_colorTableByCode.Add(color.LDrawColorCode,
                                new Color(color.RGBValue[0], color.RGBValue[1], color.RGBValue[2], color.Alpha));
                        }
                    }

                    if (blColorId != 0 && !isExportAvailable_BL)
                    {
                        if (!m_colorMappingMapFromBL.ContainsKey(blColorId))
                        {
                            m_colorMappingMapFromBL.Add(blColorId, info);
                        }
                    }

                    if (lddColorCode != 0 && !isExportAvailable_LDComplete)
                    {
                        if (!m_colorMappingMapFromLDD.ContainsKey(lddColorCode))
                        {
                            m_colorMappingMapFromLDD.Add(lddColorCode, info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                Debug.Log(line);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the code's color with alpha 0.1 and caches it on first request; a code not in the
    /// table gets mid gray at 0.1. For example, a code stored as (1, 0, 0, 1) yields (1, 0, 0,
    /// 0.1).
    /// </summary>
    public Color GetDisableColorForLDrawCode(int code)
    {
        if (!m_disableColorTableByCode.ContainsKey(code))
        {
            if (!m_colorTableByCode.ContainsKey(code))
            {
                m_disableColorTableByCode[code] = new Color(0.5f, 0.5f, 0.5f, 0.1f);
            }
            else
            {
                var disableColor =
                    new Color(m_colorTableByCode[code].r, m_colorTableByCode[code].g, m_colorTableByCode[code].b,
                        0.1f);
                m_disableColorTableByCode[code] = disableColor;
            }
        }

        return m_disableColorTableByCode[code];
    }

    /// <summary>
    /// Falls back to the entry for code 0 when the code is missing; if code 0 is also missing, the
    /// result is null.
    /// </summary>
    public StudioColor GetStudioColorForLDrawCode(int code)
    {
        StudioColor color;
        if (m_ldrawColorTableByCode.TryGetValue(code, out color))
        {
            return color;
        }

        m_ldrawColorTableByCode.TryGetValue(0, out color);
        return color;
    }

    /// <summary>
    /// Unknown codes give opaque black rather than an error.
    /// </summary>
    public Color GetColorForLDrawCode(int code)
    {
        Color color;
        if (m_colorTableByCode.TryGetValue(code, out color))
        {
            return color;
        }

        return Color.black;
    }

    /// <summary>
    /// Returns the instruction color for a code, cached per code separately for RGB and CMYK mode.
    /// It prefers the record's instruction RGB or CMYK value and otherwise uses the plain display
    /// color; the cache is cleared only by LoadCustomColorDefinitionFromUserLocalPaths.
    /// </summary>
    public Color GetInsColorForLDrawCode(int code, bool useCMYK = false)
    {
        Color color;
        if (useCMYK)
        {
            if (m_insCMYKColorTableByCode.TryGetValue(code, out color))
            {
                return color;
            }
        }
        else
        {
            if (m_insColorTableByCode.TryGetValue(code, out color))
            {
                return color;
            }
        }

        // An unknown code resolves to the code-0 record here, but the result is cached under the
        // requested code.
        StudioColor studioColor = GetStudioColorForLDrawCode(code);

        if (!useCMYK && studioColor.InsRGBValue != null)
        {
            color = new Color(studioColor.InsRGBValue[0], studioColor.InsRGBValue[1], studioColor.InsRGBValue[2],
                studioColor.Alpha);
        }
        else if (useCMYK && studioColor.InsCMYKValue != null)
        {
            // Converts CMYK to RGB as (1 - C)(1 - K), and likewise for M and Y; for example, C 0.2
            // with K 0.5 gives red 0.8 × 0.5 = 0.4. Alpha comes from the record.
            float Cyanvalue = (1f - studioColor.InsCMYKValue[0]) * (1f - studioColor.InsCMYKValue[3]);
            float Magentavalue = (1f - studioColor.InsCMYKValue[1]) * (1f - studioColor.InsCMYKValue[3]);
            float Yellowvalue = (1f - studioColor.InsCMYKValue[2]) * (1f - studioColor.InsCMYKValue[3]);

            color = new Color(Cyanvalue, Magentavalue, Yellowvalue, studioColor.Alpha);
        }
        else
        {
            color = GetColorForLDrawCode(code);
        }

        // The key is known to be absent here, because the cache lookup above missed, so Add cannot
        // collide.
        if (!useCMYK)
        {
            m_insColorTableByCode.Add(code, color);
        }
        else
        {
            m_insCMYKColorTableByCode.Add(code, color);
        }

        return color;
    }


    //Get and set Studio color directly
    public StudioColor GetStudioColor(int studioColorCode)
    {
        // Resolves a Studio id through the Studio mapping to its LDraw code and returns that
        // record, or the code-0 record if that code is not loaded.
        StudioColor color;
        ColorMappingInfo info;
        if (m_colorMappingMapFromStudio.TryGetValue(studioColorCode, out info))
        {
            if (m_ldrawColorTableByCode.TryGetValue(info.ldrawColorCode, out color))
            {
                return color;
            }

            m_ldrawColorTableByCode.TryGetValue(0, out color);
        }
        else if (studioColorCode == -10)
        {
            // Three negative Studio ids without a Studio mapping go to fixed LDraw codes; any
            // other unmapped id gets the code-0 record.
            m_ldrawColorTableByCode.TryGetValue(256, out color);
        }
        else if (studioColorCode == -11)
        {
            m_ldrawColorTableByCode.TryGetValue(80, out color);
        }
        else if (studioColorCode == -12)
        {
            m_ldrawColorTableByCode.TryGetValue(82, out color);
        }
        else
        {
            m_ldrawColorTableByCode.TryGetValue(0, out color);
        }

        return color;
    }

    /// <summary>
    /// Linear search for an exact component match, so a color that differs by any rounding gives
    /// -1. When several codes share one color, the first in dictionary enumeration order wins.
    /// </summary>
    public int GetLDrawCodeForColor(Color color)
    {
        var listColors = m_colorTableByCode.Values;
        foreach (KeyValuePair<int, Color> a in m_colorTableByCode)
        {
            if (a.Value.Equals(color))
            {
                return a.Key;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the live values view, so colors added later appear in it.
    /// </summary>
    public ICollection GetLDrawColors()
    {
        return m_ldrawColorTableByCode.Values;
    }

    /// <summary>
    /// Returns the internal dictionary itself, so changes made through it alter what every lookup
    /// here returns.
    /// </summary>
    public Dictionary<int, Color> GetLDrawColorCodeToColorDic()
    {
        return m_colorTableByCode;
    }

    /// <summary>
    /// Maps a price to a tint between white and a gold color on a log scale; prices of 0 or less
    /// and of 5 or more give full gold.
    /// </summary>
    public Color GetColorForPrice(float price)
    {
        // t = log10(price × 10) / 1.69897, so price 0.1 gives 0 (white), 0.5 gives about 0.41 and
        // 2 gives about 0.77. Below 0.1 the log is negative, and Lerp clamps it to white.
        if (price < 5 && price > 0)
        {
            return Color.Lerp(Color.white, new Color(0.83137f, 0.6862745f, 0.215686f),
                Mathf.Log10(Mathf.Max(price * 10, 0)) / 1.69897f);
        }

        return new Color(0.83137f, 0.6862745f, 0.215686f);
    }

    /// <summary>
    /// Turns a price into one to four '$' marks on the same log scale, returning "-" for prices of
    /// 0 or less.
    /// </summary>
    public static string GetMarksForPrice(float price)
    {
        if (price > 0)
        {
            // Count = min(4, 1 + max(round(2t), 0)). Price 0.5 gives 2t of about 0.82, which
            // rounds to 1, so "$$"; price 5 gives 2, so "$$$"; price 50 gives about 3.18, so
            // "$$$$"; price 0.05 gives a negative value, so "$".
            return new string('$', Mathf.Min(4, 1 + Mathf.Max(Mathf.RoundToInt(Mathf.Log10(Mathf.Max(price * 10, 0)) / 1.69897f * 2), 0)));
        }

        return "-";
    }


    //color를 전달해 주면 가장 유사한 색을 ldrawColorcode 형태로 변환
    public int GetSimilarColorCodeForColor_YUV(Color color)
    {
        // Finds the nearest solid color by squared distance in YUV space and returns 15 when no
        // Solid Colors entry exists. Input and table colors are both scaled to 0–255 before the
        // transform, so distances are on that scale.
        int ldrawCode = 15;
        float minimumValue = float.MaxValue;
        var targetYuvColor = yuvTransformMatrix.MultiplyPoint(
            new Vector3(
                color.r,
                color.g,
                color.b) * 255);


        // Only Solid Colors are candidates; unlike the RGB search, no code is excluded by value
        // here.
        foreach (StudioColor c in m_ldrawColorTableByCode.Values)
        {
            if (c.CategoryName != "Solid Colors") continue;

            // Each record's YUV value is computed once and stored on the StudioColor for later
            // searches; it is not recomputed if that record's RGB later changes.
            if (c.YUVValue == null)
            {
                c.YUVValue = new float[3];
                var tmpYuvColor = yuvTransformMatrix.MultiplyPoint(
                    new Vector3(
                        c.RGBValue[0],
                        c.RGBValue[1],
                        c.RGBValue[2]
                    ) * 255);
                c.YUVValue[0] = tmpYuvColor.x;
                c.YUVValue[1] = tmpYuvColor.y;
                c.YUVValue[2] = tmpYuvColor.z;
            }

            // Ties keep the first candidate found, because only a strictly smaller distance
            // replaces the current best.
            float currentValue = Mathf.Pow(c.YUVValue[0] - targetYuvColor[0], 2) +
                                 Mathf.Pow(c.YUVValue[1] - targetYuvColor[1], 2) +
                                 Mathf.Pow(c.YUVValue[2] - targetYuvColor[2], 2);
            if (currentValue < minimumValue)
            {
                minimumValue = currentValue;
                ldrawCode = c.LDrawColorCode;
            }
        }

        return ldrawCode;
    }

    //color를 전달해 주면 가장 유사한 색을 ldrawColorcode 형태로 변환
    public int GetSimilarColorCodeForColor_RGB(Color color)
    {
        // Finds the nearest solid color by squared RGB distance on the 0–1 scale, ignoring alpha,
        // and returns 15 when there is no candidate. For example, target (1, 0, 0) against (0.8,
        // 0.1, 0.1) scores 0.04 + 0.01 + 0.01 = 0.06.
        int ldrawCode = 15;
        float minimumValue = float.MaxValue;

        foreach (StudioColor c in m_ldrawColorTableByCode.Values)
        {
            // CurrentColorCode and code 24 are never returned by this search.
            if (c.LDrawColorCode == CurrentColorCode || c.LDrawColorCode == 24) continue;
            if (c.CategoryName != "Solid Colors") continue;

            float currentValue = Mathf.Pow(c.RGBValue[0] - color[0], 2) +
                                 Mathf.Pow(c.RGBValue[1] - color[1], 2) +
                                 Mathf.Pow(c.RGBValue[2] - color[2], 2);
            if (currentValue < minimumValue)
            {
                minimumValue = currentValue;
                ldrawCode = c.LDrawColorCode;
            }
        }

        return ldrawCode;
    }

    /// <summary>
    /// Finds the nearest solid color by the delta from ColorUtils.getColorDeltaE. With a major list
    /// and a positive threshold, those codes are tried first and the best one under the cutoff is
    /// returned; otherwise the full search runs. onlyUseGrayColor limits the search to the Neutral
    /// family list, which exists only after Initialize.
    /// </summary>
    public int GetSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false,
        List<int> majorColorCodeList = null, float threshold = 0f)
    {
        int ldrawCode = 15;
        float minimumValue = float.MaxValue;
        ColorUtils.rgbColor targetYuvColor = new ColorUtils.rgbColor(color.r, color.g, color.b);


        ICollection<StudioColor> list = m_ldrawColorTableByCode.Values;
        if (onlyUseGrayColor)
        {
            list = m_colorFamilyDic[StudioColor.ColorFamilyT.Neutral];
        }

        // The cutoff is threshold × 100, so threshold 0.05 accepts a delta below 5. Major codes
        // are not filtered by category or palette flag, and unknown codes resolve to the code-0
        // record.
        if (majorColorCodeList != null && threshold > 0)
        {
            foreach (var majorColor in majorColorCodeList)
            {
                var studioColor = GetStudioColorForLDrawCode(majorColor);
                if (studioColor.RGBColor == null)
                {
                    studioColor.RGBColor = new ColorUtils.rgbColor(studioColor.RGBValue[0], studioColor.RGBValue[1],
                        studioColor.RGBValue[2]);
                }

                var currentValue = ColorUtils.getColorDeltaE(targetYuvColor, studioColor.RGBColor);
                if (currentValue < threshold * 100f && currentValue < minimumValue)
                {
                    minimumValue = currentValue;
                    ldrawCode = studioColor.LDrawColorCode;
                }
            }

            // A minimum still at float.MaxValue means no major color passed the cutoff, so the
            // full search below decides.
            if (minimumValue != float.MaxValue)
            {
                return ldrawCode;
            }
        }

        foreach (StudioColor c in list)
        {
            if (c.CategoryName != "Solid Colors") continue;
            // The ColorUtils color is built once per record and stored on it for later calls.
            if (c.RGBColor == null)
            {
                c.RGBColor = new ColorUtils.rgbColor(c.RGBValue[0], c.RGBValue[1], c.RGBValue[2]);
            }

            float currentValue = ColorUtils.getColorDeltaE(targetYuvColor, c.RGBColor);

            if (currentValue < minimumValue)
            {
                minimumValue = currentValue;
                ldrawCode = c.LDrawColorCode;
            }
        }

        return ldrawCode;
    }

    /// <summary>
    /// True only when the code's BL id maps back to the same code. CurrentColorCode gets -1, whose
    /// reverse lookup yields -1 unless -1 is a BL key, so it is reported unavailable.
    /// </summary>
    public bool IsAvailableInBLCatalog(int ldrawColorCode)
    {
        int blColorId = GetBLColorIdFromLDrawId(ldrawColorCode);
        return GetLDrawColorCodeFromBLId(blColorId) == ldrawColorCode;
    }

    /// <summary>
    /// Loads all definition files, then builds the family lists; the order matters because
    /// GenerateColorFamily reads the tables the loaders fill. The loader's return value is ignored,
    /// so a missing main file leaves empty tables and empty family lists.
    /// </summary>
    public void Initialize()
    {
        LoadColorDefinitionFromLocal();
        GenerateColorFamily();
    }

    /// <summary>
    /// Only the static reference is cleared; the tables remain while other references to this
    /// object exist.
    /// </summary>
    public void Dispose()
    {
        Instance = null;
    }
}
