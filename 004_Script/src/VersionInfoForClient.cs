/*
 * Reads and writes the client's two version entries, a patch version and an all-in-one version,
 * each as a header line followed by a value line, and records whichever of them is higher in
 * lastlyUpdated.
 */
using System;

public class VersionInfoForClient
{
    public Version_Date allInOneVersion = new Version_Date();

    public Version_Date version = new Version_Date();

    public Version_Date lastlyUpdated;

    public bool parseString(string str)
    {
        string[] splitSeparators = new string[] { "\r\n", "\n" };
        // Any exception, such as one from a null input, makes parsing report false.
        try
        {
            string[] items = str.Split(splitSeparators, StringSplitOptions.None);

            Version_Date currentVersion = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].StartsWith("Version"))
                {
                    currentVersion = version;
                    continue;
                }

                if (items[i].StartsWith("All-In-One Version"))
                {
                    currentVersion = allInOneVersion;
                    continue;
                }

                // Each non-header line after a header is passed to SetVersion on the current
                // target. SetVersion rejects empty lines, so the last non-empty line under a
                // header wins, and lines before any header are ignored.
                if (currentVersion != null)
                {
                    currentVersion.SetVersion(items[i]);
                }
            }

            // When the two versions are equal, allInOneVersion is chosen.
            if (version.CompareTo(allInOneVersion) > 0)
            {
                lastlyUpdated = version;
            }
            else
            {
                lastlyUpdated = allInOneVersion;
            }
        }
        catch 
        {
            return false;
        }
        return true;
    }

    public string write()
    {
        string str;

        str = "Version\r\n";

        str += version.ToString() + "\r\n";

        str = str + "All-In-One Version\r\n";

        str += allInOneVersion.ToString();

        return str;
    }
}
