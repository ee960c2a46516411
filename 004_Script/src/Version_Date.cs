/*
 * Represents a version string such as 2.0.1_40 as a list of integers plus a patch number, orders
 * two versions, and carries release notes grouped by kind. SetVersion builds the list, CompareTo
 * orders by the list and then by the patch number, and ToStringForDisplay rebuilds a short form
 * from the same list. VersionString keeps the text exactly as given and is what ToString returns.
 */
using System;
using System.Collections.Generic;

public class Version_Date
{
    public enum InfoT
    {
        Bug = 1,

        Feature,

        Improvement
    }

    public enum ServiceT
    {
        Unknown = -1,

        ClosedBeta,

        OpenBeta
    }

    private int m_patchValue;

    /// <summary>
    /// The first element is 1 when the string has a _ suffix and 0 when it has none, followed by
    /// the dotted parts; 2.0.1_40 gives 1, 2, 0, 1 with patch 40.
    /// </summary>
    private List<int> m_versionValue = new List<int>();

    private List<string> bugList = new List<string>();

    private List<string> featureList = new List<string>();

    private List<string> improvementList = new List<string>();

    public string VersionString { get; set; } = "";

    public Version_Date()
    {
    }

    public Version_Date(string str)
    {
        SetVersion(str);
    }

    public bool IsMandatory { get; set; }

    public ICollection<string> BugInfos
    {
        get {  return bugList; }
    }
    public ICollection<string> FeatureInfos
    {
        get { return featureList; }
    }
    public ICollection<string> ImprovementInfos
    {
        get { return improvementList; }
    }

    /// <summary>
    /// The text before the first space is the InfoT number, and the rest, trimmed and with line
    /// breaks removed, is the note; 1 Fixed crash adds Fixed crash to the bug list. A line with no
    /// space or a non-numeric prefix is logged and skipped, and numbers outside InfoT are dropped.
    /// </summary>
    public void addInfo(string str)
    {
        if (str == null)
        {
            return;
        }
        try
        {
            int index = str.IndexOf(' ');

            InfoT typeNo = (InfoT)int.Parse(str.Substring(0, index));

            string infoString = str.Substring(index).Trim().Replace("\r", "").Replace("\n", "");
            switch (typeNo)
            {
                case InfoT.Bug:
                    bugList.Add(infoString);
                    break;
                case InfoT.Feature:
                    featureList.Add(infoString);
                    break;
                case InfoT.Improvement:
                    improvementList.Add(infoString);
                    break;
            }
        }
        catch (Exception exc)
        {
            UnityEngine.Debug.LogException(exc);
        }
    }

    /// <summary>
    /// Returns false only for null or empty input, leaving the current value unchanged; otherwise
    /// it returns true. Non-numeric parts become 0, and an unparsable suffix leaves the patch
    /// number as it was.
    /// </summary>
    public bool SetVersion(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }
        string[] array = str.Split('_');
        VersionString = str;
        m_versionValue.Clear();
        if (array.Length == 1)
        {
            m_versionValue.Add(0);
        }
        else
        {
            m_versionValue.Add(1);
            try
            {
                m_patchValue = int.Parse(array[1]);
            }
            catch
            {
            }
        }
        string[] versionParts = array[0].Split('.');
        foreach (string s in versionParts)
        {
            int num = 0;
            try
            {
                num = int.Parse(s);
            }
            catch
            {
            }
            m_versionValue.Add(num);
        }
        return true;
    }

    /// <summary>
    /// Compares element by element, so any suffixed version ranks above any unsuffixed one because
    /// of the leading 1. When one list is a prefix of the other, the longer one wins, so 2.0 is
    /// below 2.0.1. Only equal lists fall through to the patch number, so 2.0.1_40 is below
    /// 2.0.1_75. other must not be null.
    /// </summary>
    public int CompareTo(Version_Date other)
    {
        for (int i = 0; i < m_versionValue.Count; i++)
        {
            if (other.m_versionValue.Count == i)
            {
                return 1;
            }
            if (m_versionValue[i] == other.m_versionValue[i])
            {
                continue;
            }
            if (m_versionValue[i] < other.m_versionValue[i])
            {
                return -1;
            }
            return 1;
        }
        if (other.m_versionValue.Count > m_versionValue.Count)
        {
            return -1;
        }
        return m_patchValue.CompareTo(other.m_patchValue);
    }

    public override string ToString()
    {
        return VersionString;
    }

    /// <summary>
    /// Walks the list from the end down to index 1, skipping the leading suffix flag and dropping
    /// trailing zeros at index 3 or above. For example, 1, 2, 1, 0 with patch 5 gives 2.1 (5), and
    /// 1, 2, 0, 1 with patch 40 gives 2.0.1 (40).
    /// </summary>
    public string ToStringForDisplay()
    {
        string text = "";
        bool flag = true;
        for (int num = m_versionValue.Count - 1; num >= 1; num--)
        {
            if (num < 3)
            {
                flag = false;
            }
            if (flag)
            {
                if (m_versionValue[num] == 0)
                {
                    continue;
                }
                flag = false;
            }
            if (text.Length > 0)
            {
                text = m_versionValue[num] + "." + text;
                continue;
            }
            text = m_versionValue[num].ToString();
        }
        return text + " (" + m_patchValue + ")";
    }
}
