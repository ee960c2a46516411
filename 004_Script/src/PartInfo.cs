/*
 * Holds one part's catalog record: its item numbers in several numbering schemes, category
 * indexes, flexible-part kind and render-angle offsets. A record is filled from one tab-separated
 * line by initWithLine, and ToString writes the fields back in the same column order. Records
 * compare and hash by the numeric studio item number alone, so two records with the same number
 * count as equal in sets and dictionaries.
 */
using System;
using UnityEngine;

public class PartInfo
{
    public string baseStudioItemNo;
    public int blCategoryIndex;
    public int blCategorySubIndex;
    public string blItemKey;
    public string blItemNo;
    public string description;
    public int easyCategoryIndex;
    public bool isAssembly;
    public bool isDecorated;
    public bool isFlexible;
    public bool isNew;
    public string lddItemNo;
    public string ldrawItemNo;

    public float logoRotation;

    public string studioItemNo;

    /// <summary>
    /// Numeric form of studioItemNo, set at the end of initWithLine; Equals and GetHashCode rely on
    /// it.
    /// </summary>
    public int studioItemNo_Int;
    public int xpCategoryIndex;
    public int xpCategorySubIndex;
    public FlexiblePartType flexiblePartType = FlexiblePartType.None;

    public string flexibleType = "";

    public string option = "o";
    /// <summary>
    /// Two separate offset slots; RenderAngleOffset reads and writes whichever one
    /// IsUsingCustomAngle selects.
    /// </summary>
    private Vector3 renderAngleOffset_Custom = Vector3.zero;
    private Vector3 renderAngleOffset_Default = Vector3.zero;

    public PartInfo()
    {
    }

    public PartInfo(PartInfo original)
    {
        studioItemNo = original.studioItemNo;
        studioItemNo_Int = original.studioItemNo_Int;
        baseStudioItemNo = original.baseStudioItemNo;
        description = original.description;
        blItemNo = original.blItemNo;
        blItemKey = original.blItemKey;
        ldrawItemNo = original.ldrawItemNo;
        lddItemNo = original.lddItemNo;
        option = original.option;
        blCategoryIndex = original.blCategoryIndex;
        blCategorySubIndex = original.blCategorySubIndex;
        xpCategoryIndex = original.xpCategoryIndex;
        xpCategorySubIndex = original.xpCategorySubIndex;
        easyCategoryIndex = original.easyCategoryIndex;
        isAssembly = original.isAssembly;
        isFlexible = original.isFlexible;
        renderAngleOffset_Custom = original.renderAngleOffset_Custom;
        renderAngleOffset_Default = original.renderAngleOffset_Default;
        // Copying the flag together with both slots makes the copy's RenderAngleOffset return the
        // same vector as the original's.
        IsUsingCustomAngle = original.IsUsingCustomAngle;
        logoRotation = original.logoRotation;
    }


    public string CachedBLCategoryKey { get; set; }

    public string CachedXPCategoryKey { get; set; }

    public string CachedEasyCategoryKey { get; set; }

    public Vector3 RenderAngleOffset
    {
        get
        {
            if (IsUsingCustomAngle) return renderAngleOffset_Custom;
            return renderAngleOffset_Default;
        }

        set
        {
            // The flag must be set before assigning: with IsUsingCustomAngle false, setting
            // (0,90,0) changes only the default slot, and a later switch to true reads the
            // untouched custom slot.
            if (IsUsingCustomAngle) renderAngleOffset_Custom = value;
            else renderAngleOffset_Default = value;
        }
    }

    public bool IsUsingCustomAngle { get; set; }


    /// <summary>
    /// Official means option "o", a non-empty PriviNex number and a positive PriviNex category.
    /// </summary>
    public bool IsOfficialPart
    {
        get => option == "o" && !string.IsNullOrEmpty(blItemNo) && blCategoryIndex > 0;
    }


    public bool initWithLine(string line)
    {
        // Columns in order: studio number, base studio number, PriviNex number and key, LDraw
        // number, LDD number, description, option, then PriviNex category, sub-category and easy
        // category, with optional assembly, flexible type, decorated and XP category columns after
        // them.
        var tokens = line.Split('\t');
        if (tokens.Length < 10) return false;
        try
        {
            studioItemNo = tokens[0].Trim().ToLower();
            baseStudioItemNo = tokens[1].Trim().ToLower();
            blItemNo = tokens[2].Trim().ToLower();
            blItemKey = tokens[3].Trim().ToLower();
            ldrawItemNo = tokens[4].Trim().ToLower();
            // An LDraw number such as "3001" becomes "3001.dat"; an empty one stays empty.
            if (!string.IsNullOrEmpty(ldrawItemNo) && !ldrawItemNo.EndsWith(".dat")) ldrawItemNo += ".dat";

            lddItemNo = tokens[5].Trim().ToLower();
            description = tokens[6].Trim();
            option = tokens[7].Trim().ToLower();

            blCategoryIndex = int.Parse(tokens[8]);
            blCategorySubIndex = int.Parse(tokens[9]);
            easyCategoryIndex = int.Parse(tokens[10]);

            // "True", as ToString writes it, lower-cases to "true", so the written form reads back
            // correctly.
            if (tokens.Length > 11) isAssembly = tokens[11].Trim().ToLower().Equals("true");
            // Without this column, isFlexible and flexiblePartType keep their earlier values,
            // which are false and None on a fresh record.
            if (tokens.Length > 12)
            {
                isFlexible = false;
                var flexibleTypeStr = tokens[12].Trim().ToLower();

                if (flexibleTypeStr.Equals("chain"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.Chain;
                }
                else if (flexibleTypeStr.Equals("chain_short"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.Chain_Short;
                }
                else if (flexibleTypeStr.Equals("hose"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.Hose;
                }
                else if (flexibleTypeStr.Equals("hose_3mm"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.Hose_3mm;
                }
                else if (flexibleTypeStr.Equals("hose_2mm_tab"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.Hose_2mm_Tab;
                }
                else if (flexibleTypeStr.Equals("hose_tab"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.Hose_Tab;
                }
                else if (flexibleTypeStr.Equals("string"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.String;
                }
                else if (flexibleTypeStr.Equals("softaxle"))
                {
                    isFlexible = true;
                    flexiblePartType = FlexiblePartType.SoftAxle;
                }
                else
                {
                    // Any unrecognised text, including an empty column, counts as not flexible.
                    isFlexible = false;
                    flexiblePartType = FlexiblePartType.None;
                }

                // Only a recognised kind is kept as text, so ToString writes an empty column for
                // parts that are not flexible.
                flexibleType = isFlexible ? flexibleTypeStr : "";
            }

            if (tokens.Length > 13) isDecorated = tokens[13].Trim().ToLower().StartsWith("true");
            if (tokens.Length > 14 && !string.IsNullOrEmpty(tokens[14]))
                xpCategoryIndex = int.Parse(tokens[14]);
            else
                xpCategoryIndex = 0;

            if (tokens.Length > 15 && !string.IsNullOrEmpty(tokens[15]))
                xpCategorySubIndex = int.Parse(tokens[15]);
            else
                xpCategorySubIndex = -1; // -1 means not yet defined..

            // A non-numeric studio number throws here and ends in the catch. Fields already
            // assigned before any failing step keep their new values even though the method
            // returns false.
            studioItemNo_Int = int.Parse(studioItemNo);
        }
        catch
        {
            Debug.Log(line);
            return false;
        }

        return true;
    }

    public override string ToString()
    {
        // Writes the first sixteen columns in the order initWithLine reads them. The ".dat" suffix
        // is kept, and the suffix check leaves it unchanged on a second read.
        return studioItemNo + "\t" + baseStudioItemNo + "\t" + blItemNo + "\t" +
               blItemKey + "\t" + ldrawItemNo + "\t" + lddItemNo + "\t" + description + "\t" + option + "\t" +
               blCategoryIndex.ToString() + "\t" + blCategorySubIndex.ToString() + "\t" +
               easyCategoryIndex.ToString() + "\t" + isAssembly.ToString() + "\t" + flexibleType + "\t" +
               isDecorated.ToString() + "\t" + xpCategoryIndex.ToString() + "\t" + xpCategorySubIndex.ToString();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        // Compares only the numeric studio number, so records that differ in description or
        // categories are still equal when their numbers match.
        return studioItemNo_Int.Equals(((PartInfo)obj).studioItemNo_Int);
    }

    public override int GetHashCode()
    {
        // Equal records share a studio number, so they also share this hash.
        return studioItemNo_Int;
    }

    public void ClearRenderAngleInfo()
    {
        // Clearing the flag as well as both slots leaves RenderAngleOffset returning Vector3.zero.
        IsUsingCustomAngle = false;
        renderAngleOffset_Custom = Vector3.zero;
        renderAngleOffset_Default = Vector3.zero;
    }
}
