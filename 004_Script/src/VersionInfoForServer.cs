/*
 * Parses and writes the server's version list. Its Patches section holds patch versions with their
 * notes, and its All-In-One Version section holds one version. parseString fills allInOneVersion
 * and patchVersionList. isMyVersionIsValid, getNewVersionDates and isHaveMandatory then compare
 * each patch with a local version through Version_Date.CompareTo. write emits the line format that
 * parseString reads, except that it does not write a mandatory marker on the all-in-one version.
 */
using System;
using System.Collections.Generic;

public class VersionInfoForServer
{
    public Version_Date allInOneVersion = new Version_Date();

    public List<Version_Date> patchVersionList = new List<Version_Date>();
    public Version_Date VersionOfAllInOne
    {
        get
        {
            return allInOneVersion;
        }
    }

    public bool parseString(string str)
    {
        try
        {
            string[] array = str.Split('\n');

            int curVersionCheckType = -1; // 0=all-in-one, 1=patch;
            Version_Date newer = null;

            // Lines before the first header are skipped because the section type starts at -1.
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].StartsWith("Patches"))
                {
                    curVersionCheckType = 1;
                }
                else if (array[i].StartsWith("All-In-One Version"))
                {
                    curVersionCheckType = 0;
                }
                else if (curVersionCheckType >= 0)
                {
                    // A line starting with 0 holds a version after two characters, as in 0
                    // 2.0.1_40; a line starting with -0 marks it mandatory, and the version starts
                    // after three characters. In the all-in-one section a later version line
                    // replaces the earlier one, while in the patch section each one is appended.
                    if (array[i].StartsWith("0"))
                    {
                        newer = new Version_Date();
                        if (newer.SetVersion(array[i].Substring(2)))
                        {
                            if (curVersionCheckType == 0)
                            {
                                allInOneVersion = newer;
                            }
                            else if (curVersionCheckType == 1)
                            {
                                patchVersionList.Add(newer);
                            }
                        }
                    }
                    else if (array[i].StartsWith("-0"))
                    {
                        newer = new Version_Date();
                        newer.IsMandatory = true;
                        if (newer.SetVersion(array[i].Substring(3)))
                        {
                            if (curVersionCheckType == 0)
                            {
                                allInOneVersion = newer;
                            }
                            else if (curVersionCheckType == 1)
                            {
                                patchVersionList.Add(newer);
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(array[i]))
                    {
                        newer.addInfo(array[i]);
                    }
                }
            }
        }
        catch (Exception arg)
        {
            UnityEngine.Debug.LogException(arg);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when the local version equals one of the patches in every number including the
    /// patch value. It also returns true when the list is empty or a comparison throws. For
    /// example, 2.0.1_40 is valid against a list holding 2.0.1_40 but not against one holding only
    /// 2.0.1_75.
    /// </summary>
    public bool isMyVersionIsValid(Version_Date localVersionDate)
    {
        if (patchVersionList.Count == 0)
        {
            UnityEngine.Debug.Log("No patch versions were read from the server.");
            return true;
        }

        try
        {
            foreach (Version_Date patchVersionDate in patchVersionList)
            {
                if (patchVersionDate.CompareTo(localVersionDate) == 0)
                {
                    return true;
                }
            }
        }
        catch (Exception arg)
        {
            UnityEngine.Debug.LogException(arg);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Collects, in list order, every patch strictly newer than the local version; an equal version
    /// is excluded.
    /// </summary>
    public ICollection<Version_Date> getNewVersionDates(Version_Date localVersionDate)
    {
        List<Version_Date> list = new List<Version_Date>();
        foreach (Version_Date patchVersionDate in patchVersionList)
        {
            if (patchVersionDate.CompareTo(localVersionDate) > 0)
            {
                list.Add(patchVersionDate);
            }
        }
        return list;
    }

    /// <summary>
    /// True if any patch newer than the local version is marked mandatory; mandatory patches at or
    /// below the local version do not count.
    /// </summary>
    public bool isHaveMandatory(Version_Date localVersionDate)
    {
        foreach (Version_Date patchVersionDate in patchVersionList)
        {
            if (patchVersionDate.CompareTo(localVersionDate) > 0 && patchVersionDate.IsMandatory)
            {
                return true;
            }
        }
        return false;
    }

    public string write()
    {
        string str;

        str = "Patches\r\n";
        foreach (Version_Date patchVersionDate in patchVersionList)
        {
            if (patchVersionDate.IsMandatory)
            {
                str = str + "-0 " + patchVersionDate.ToString() + "\r\n";
            }
            else
            {
                str = str + "0 " + patchVersionDate.ToString() + "\r\n";
            }
            // Each note is written as its InfoT number, a space and the text, which is the form
            // Version_Date.addInfo parses back.
            foreach (string info in patchVersionDate.BugInfos)
            {
                str = str + ((int)Version_Date.InfoT.Bug).ToString() + " " + info + "\r\n";
            }
            foreach (string info in patchVersionDate.FeatureInfos)
            {
                str = str + ((int)Version_Date.InfoT.Feature).ToString() + " " + info + "\r\n";
            }
            foreach (string info in patchVersionDate.ImprovementInfos)
            {
                str = str + ((int)Version_Date.InfoT.Improvement).ToString() + " " + info + "\r\n";
            }
        }

        str += "All-In-One Version\r\n";

        str = str + "0 " + allInOneVersion.ToString() + "\r\n";

        return str;
    }
}
