/*
 * Rebuilds a folder of .conn files under shortened "typical" names when the component starts. Each
 * file directly in C:/connectivity is reduced to its name without extension, and
 * convertTypicalName shortens that name. The lines of the matching source .conn file are then
 * written to AllRecreation_Including_0kbOriginalConn under the shortened name. A list of names
 * already written means the first non-empty source for each typical name wins. A typical name that
 * already exists as a file is written only when its own .conn file is missing or empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;

public class ConnFileRecreation : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        reCreateConnfile();
    }

    /// <summary>
    /// Fills the first list with names from the second. Each name is the text after the first
    /// backslash, up to its last dot, so "C:/connectivity\3001pb01.conn" gives "3001pb01" and
    /// "a.b.conn" gives "a.b". Entries whose name part has no dot are left out.
    /// </summary>
    void createFileNameWOextlist(List<string> listContentsFileNamesWOext, List<string> listContentsFileNames)
    {
        foreach(var file in listContentsFileNames)
        {
            var fileNameWOExt = "";
            var temp = file.Split('\\')[1];
            if(temp.Contains("."))
            {
                fileNameWOExt = temp.Substring(0, temp.LastIndexOf('.'));
                listContentsFileNamesWOext.Add(fileNameWOExt);
            }
        }
    }
    /// <summary>
    /// The output folder must already exist, because File.WriteAllText does not create directories.
    /// Directory.GetFiles is not recursive here, so files already in the output subfolder are never
    /// read back as sources.
    /// </summary>
    void reCreateConnfile()
    {
        var contentFiles = Directory.GetFiles("C:/connectivity");
        var listContentsFileNames = new List<string>(contentFiles);
        var listContentsFileNamesWOext = new List<string>();
        createFileNameWOextlist(listContentsFileNamesWOext, listContentsFileNames);


        var originalOne = "C:/connectivity/AllRecreation_Including_0kbOriginalConn/";

        var listDuplicateAfterModificatedFileName = new List<string>();

        foreach(var fileNameOriginal in listContentsFileNamesWOext)
        {
            var convertedTypicalName = convertTypicalName(fileNameOriginal, listContentsFileNamesWOext);
            // This branch handles a typical name that is not itself an existing file name: this
            // source's contents are copied under it.
            if (listContentsFileNamesWOext.Contains(convertedTypicalName) == false)
            {
                // Skips names with no typical form and typical names already written.
                if (!convertedTypicalName.Equals("NULL") && listDuplicateAfterModificatedFileName.Contains(convertedTypicalName) == false)
                {
                    var fullOriginalFileName = "C:/connectivity/" + fileNameOriginal + ".conn";
                    // A missing file is logged and skipped.
                    if (!File.Exists(fullOriginalFileName))
                    {
                        UnityEngine.Debug.LogError("File is not existed!!");
                        continue;
                    }

                    var strings = File.ReadAllLines(fullOriginalFileName);
                    string contentsStr = "";
                    var conts = new List<string>(strings);
                    // An empty source is only logged and is not recorded, so a later file with the
                    // same typical name can still supply the contents.
                    if (conts.Count == 0)
                        UnityEngine.Debug.Log("Contents is NULL!!");
                    else
                    {
                        // Lines are rejoined with CRLF, including after the last one.
                        foreach (var str in strings)
                            contentsStr += str + "\r\n";
                        File.WriteAllText(originalOne + convertedTypicalName + ".conn", contentsStr);
                        listDuplicateAfterModificatedFileName.Add(convertedTypicalName);
                    }

                }
            }
            else
            {
                // if the conn file that is named in typical name is empty, the source conn file's contents are written under the typical name
                if(!listDuplicateAfterModificatedFileName.Contains(convertedTypicalName))
                {
                    // A typical name listed only with another extension has no .conn file, so it
                    // also counts as missing here.
                    if (!File.Exists("C:/connectivity/" + convertedTypicalName + ".conn") || new List<string>(File.ReadAllLines("C:/connectivity/" + convertedTypicalName + ".conn")).Count == 0)
                    {
                        var contentFileFirstSource = "C:/connectivity/" + fileNameOriginal + ".conn";
                        if (!File.Exists(contentFileFirstSource))
                        {
                            UnityEngine.Debug.LogError("File is not existed!!");
                            continue;
                        }
                        UnityEngine.Debug.Log(contentFileFirstSource + " ~~~~ " + convertedTypicalName);
                        var strings = File.ReadAllLines(contentFileFirstSource);
                        string contentsStr = "";
                        var conts = new List<string>(strings);
                        if (conts.Count == 0)
                            UnityEngine.Debug.Log("ContentsForOriginal is NULL!!");
                        else
                        {
                            foreach (var str in strings)
                                contentsStr += str + "\r\n";
                            File.WriteAllText(originalOne + convertedTypicalName + ".conn", contentsStr);
                            listDuplicateAfterModificatedFileName.Add(convertedTypicalName);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns the text before the first rule that matches, or "NULL". Without a hyphen the rules
    /// are tried in order: first a lowercase letter, then p, then a lowercase letter or digit
    /// ("3001bpr1" → "3001"); then p or d followed by a lowercase letter or digit ("3001pb01" →
    /// "3001"); then a lowercase letter in last place ("3001a" → "3001"). With a hyphen the name is
    /// cut at the first hyphen ("3001-2" → "3001"). A match at index 0 gives no prefix, so that
    /// rule is passed over. Matching is case-sensitive.
    /// </summary>
    string convertTypicalName(string modelNameWOExt, List <string> listContentsFileNamesWOext)
    {
        string result = "NULL";
        MatchCollection matches = null;
        if (!modelNameWOExt.Contains('-'))
        {
            matches = Regex.Matches(modelNameWOExt, @"[a-z][p][a-z0-9]");
            if (matches.Count > 0)
            {
                if (matches[0].Index != 0)
                {
                    result = modelNameWOExt.Substring(0, matches[0].Index);
                    return result;
                }
            }

            matches = Regex.Matches(modelNameWOExt, @"[pd][a-z0-9]");
            if (matches.Count > 0)
            {
                if (matches[0].Index != 0)
                {
                    result = modelNameWOExt.Substring(0, matches[0].Index);
                    return result;
                }
            }
            matches = Regex.Matches(modelNameWOExt, @"[a-z]");
            if (matches.Count > 0)
            {
                // Only the first lowercase letter is checked, so "3001ab" falls through to "NULL".
                if (matches[0].Index == modelNameWOExt.Length - 1)
                {
                    result = modelNameWOExt.Substring(0, matches[0].Index);
                    return result;
                }
            }
        }
        else
        {
            matches = Regex.Matches(modelNameWOExt, @"[-]");
            if (matches.Count > 0)
            {
                // A leading hyphen gives "NULL", since the other rules are never tried on
                // hyphenated names.
                if (matches[0].Index != 0)
                {
                    result = modelNameWOExt.Substring(0, matches[0].Index);
                    return result;
                }
            }
        }
        return result;
    }
}
