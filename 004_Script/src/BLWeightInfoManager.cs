/*
 * Parses a weight file in the application data directory into a map from key to weight. The
 * private constructor loads it once, and a missing file leaves the map empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class BLWeightInfoManager
{
    static BLWeightInfoManager _instance;
    Dictionary<string, float> weightInfoDic = new Dictionary<string, float>();

    /// <summary>
    /// Returns 0 for an unknown item number, also when the file was missing.
    /// </summary>
    public float getWeightInfo(string blItemNo)
    {
        float result = 0;
        weightInfoDic.TryGetValue(blItemNo, out result);
        return result;
    }

    private BLWeightInfoManager()
    {
        loadData();
    }

    public void loadData()
    {
        var path = StudioPathInfoManager.Instance.ApplicationDataDirectory + "weightInfo.js";
        if (!File.Exists(path))
        {
            Debug.Log("No Weight Info File Exist");
            return;
        }

        Debug.Log("Load Weight Info");
        weightInfoDic = new Dictionary<string, float>();

        var lines = File.ReadAllText(path).Replace("\r", "").Split('\n');
        for (var i = 1; i < lines.Length - 1; i++)
        {
            var line = lines[i];
            var start = 0;       
            var end = line.IndexOf(':');
            var temp = line.Substring(start, end - start);
            // The key is the text before the first colon, with its first and last characters cut
            // off and quotes removed.
            temp = temp.Substring(1, temp.Length - 2).Replace("\"", "");
            
            start = end + 2 + "weight:".Length;
            end = line.IndexOf("}");
            var weight = 0.0f;
            // Any error reading the weight, including a bad substring range, is ignored and the
            // entry is stored with weight 0.
            try
            {
                weight = float.Parse(line.Substring(start, end - start).Replace("\"", ""), CultureInfo.InvariantCulture);
            }
            catch
            {
                
            }
            // A repeated key throws ArgumentException here, outside the try, and stops loading.
            weightInfoDic.Add(temp, weight);
        }
        Debug.Log("Completed Loading Weight Info: " + weightInfoDic.Count);
    }
}
