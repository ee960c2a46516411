/*
 * Represents one part entry in a palette bucket. Its model file, color code and group flag define
 * equality and a cached hash, and every setter of those three fields refreshes the hash. Assigning
 * the description parses it into counts of each digit run and a list of size numbers, which
 * isValidForNumberCount and callers use to match number queries. Expansion changes are reported
 * through a callback. The studio color is looked up lazily from the color code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class BucketItem
{
    private int colorCode = 16; // default to 16, which means use the color of the current piece
    private string description = "";
    /// <summary>
    /// Filled lazily by DescriptionLowerCase. Null means not yet computed, and the Description
    /// setter resets it.
    /// </summary>
    private string descriptionLowerCase;
    private int hashCode = 0;
    private bool m_IsExpanding = false;
    private StudioColor m_StudoiColor;

    private string modelFileName = "";
    private bool isGroupRepresentative;
    private string modelName = "";

    /// <summary>
    /// Maps each run of digits in Description, as text, to how often it occurs. For "Brick 2 x 2"
    /// it holds {"2": 2}.
    /// </summary>
    private Dictionary<string, int> numberCountMap;

    /// <summary>
    /// Numbers taken from size patterns such as "1 x 2" or "1 x 2 x 3" in Description, in the order
    /// they appear.
    /// </summary>
    private List<int> numberList;
    public VoidDelegate onCollapsingStateChanged;

    public BucketItem()
    {
        // Sets the hash for the initial field values (empty file name, color 16, not a group
        // representative), so GetHashCode agrees with Equals before any setter runs.
        updateHashCode();
    }

    public BucketItem(BucketItem other)
    {
        // Each setter used here runs its side effects. Description rebuilds the number caches, and
        // ColorCode, ModelFileName and IsGroupRepresentative refresh the hash.
        Description = other.Description;
        // A source item that follows the current color is pinned to the building palette's color
        // code. The copy then hashes and compares under that concrete code rather than 16.
        if (other.ColorCode == 16)
        {
            ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
        }
        else
        {
            ColorCode = other.ColorCode;
        }
        modelName = other.modelName;
        ModelFileName = other.ModelFileName;
        IsGroupRepresentative = other.IsGroupRepresentative;
        IsASubmodelItem = other.IsASubmodelItem;
        IsPin = other.IsPin;
    }

    public int qty { get; set; }

    public int usedQty { get; set; }

    public Bucket ParentCategory { get; set; }

    public string ModelFileName
    {
        get => modelFileName;
        set
        {
            modelFileName = value;
            updateHashCode();
        }
    }

    public string ModelName
    {
        get => modelName;
        set
        {
            modelName = value;
            if (modelName == null) modelName = "";
        }
    }

    public string Description
    {
        get => description;
        set
        {
            description = value;
            if (description == null) description = "";

            // Clearing all three caches makes updateNumberCountMap rebuild both number caches from
            // the new text. The lowercase form is rebuilt on its next read.
            descriptionLowerCase = null;
            numberCountMap = null;
            numberList = null;

            updateNumberCountMap();
        }
    }

    public string DescriptionLowerCase
    {
        get
        {
            if (descriptionLowerCase == null)
            {
                if (description == null || description == "")
                {
                    descriptionLowerCase = "";
                }
                else
                {
                    descriptionLowerCase = description.ToLower();
                }
            }

            return descriptionLowerCase;
        }
    }

    public Dictionary<string, int> NumberCountMap
    {
        get
        {
            if (numberCountMap == null)
            {
                updateNumberCountMap();
            }

            return numberCountMap;
        }
    }

    public List<int> NumberList
    {
        get
        {
            if (numberList == null)
            {
                updateNumberCountMap();
            }

            return numberList;
        }
    }

    public bool IsGroupRepresentative
    {
        get => isGroupRepresentative;
        set
        {
            isGroupRepresentative = value;
            updateHashCode();
        }
    }

    public bool IsASubmodelItem { get; set; }

    public bool IsPin { get; set; }

    public bool IsExpanding
    {
        get => m_IsExpanding;
        set
        {
            // Listeners are called only on an actual change, so setting the same value again
            // raises nothing.
            if (m_IsExpanding == value) return;

            m_IsExpanding = value;

            if (onCollapsingStateChanged != null)
            {
                onCollapsingStateChanged.Invoke();
            }
        }
    }

    public bool IsUsingCurrentColor => ColorCode == 16;

    public int ColorCode
    {
        get => colorCode;
        set
        {
            colorCode = value;
            updateHashCode();
        }
    }

    public StudioColor StudioColor
    {
        get
        {
            // Color 16 has no fixed studio color, so this returns null instead of doing a library
            // lookup.
            if (colorCode == 16) return null;
            // The first non-null lookup result is kept and returned on later reads.
            if (m_StudoiColor == null) m_StudoiColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
            return m_StudoiColor;
        }
    }

    /// <summary>
    /// Returns true when every number in numCountMap occurs in this description at least as often.
    /// For example, the query {"2": 2} matches "Brick 2 x 2" (count 2) but not "Brick 2 x 4" (count
    /// 1). An empty query always matches.
    /// </summary>
    public bool isValidForNumberCount(Dictionary<string, int> numCountMap)
    {
        var value = 0;
        foreach (var key in numCountMap.Keys)
            if (NumberCountMap.TryGetValue(key, out value))
            {
                if (numCountMap[key] <= value)
                    continue;
                return false;
            }
            else
            {
                return false;
            }

        return true;
    }

    /// <summary>
    /// Fills whichever of the two number caches is null. Both scans run over Description, which its
    /// setter keeps non-null.
    /// </summary>
    private void updateNumberCountMap()
    {
        if (numberCountMap == null)
        {
            numberCountMap = new Dictionary<string, int>();
            var matches = Regex.Matches(Description, @"\d+");
            int value = 0;
            foreach (Match match in matches)
            {
                var key = match.Value;
                if (numberCountMap.TryGetValue(key, out value))
                {
                    numberCountMap[key] = value + 1;
                }
                else
                {
                    numberCountMap[key] = 1;
                }
            }
        }

        if (numberList == null)
        {
            numberList = new List<int>();
            // The three-part alternative comes first, so "1 x 2 x 3" is taken whole, giving 1, 2,
            // 3, rather than only its first two numbers. Splitting on 'x' and trimming leaves
            // digit-only pieces for int.Parse.
            var sizeMatches = Regex.Matches(Description, @"\d+ x \d+ x \d+|\d+ x \d+");
            foreach (Match match in sizeMatches)
            {
                var splits = match.Value.Split('x');
                foreach (var split in splits) numberList.Add(int.Parse(split.Trim()));
            }
        }
    }

    /// <summary>
    /// Hash uses the same three fields as Equals; each of their setters refreshes it.
    /// </summary>
    private void updateHashCode()
    {
        // For example, file "3001.dat", color 4 and no group flag give the string
        // "3001.dat_4_False" before hashing.
        hashCode = (modelFileName + "_" + colorCode + "_" + isGroupRepresentative).GetHashCode();
    }

    public override bool Equals(object obj)
    {
        var other = obj as BucketItem;
        if (other == null) return false;

        // Description, model name, quantities and the pin or submodel flags do not take part in
        // equality.
        return ModelFileName.Equals(other.ModelFileName)
               && ColorCode == other.ColorCode
               && IsGroupRepresentative == other.IsGroupRepresentative;
    }

    public override int GetHashCode()
    {
        return hashCode;
    }

    public delegate void VoidDelegate();
}
