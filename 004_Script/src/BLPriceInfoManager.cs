/*
 * Parses a price file in the application data directory into a dictionary of PriceInfo records,
 * each with four price values. The private constructor loads once. loadData replaces the
 * dictionary only when the file exists, so a missing file keeps whatever was loaded before, which
 * is empty at start. getPriceInfo looks records up by item number and color id joined with two
 * underscores.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class PriceInfo
{
    public string blItemNo;
    public int colorId;
    public float price_100;
    public float price_500;
    public float price_1000;
    public float price_10000;
}

public class BLPriceInfoManager
{
    Dictionary<string, PriceInfo> priceInfoDic = new Dictionary<string, PriceInfo>();

    public PriceInfo getPriceInfo(string blItemNo, int colorId)
    {
        // Entries are stored under the key text read from the file, so a lookup hits only when
        // that text has this form; item 3001 with color 5 gives 3001__5.
        var key = blItemNo + "__" + colorId.ToString();
        if(priceInfoDic.TryGetValue(key, out PriceInfo priceInfo))
        {
            return priceInfo;
        }

        return null;
    }

    private BLPriceInfoManager()
    {
        loadData();
    }

    public void loadData()
    {
        var path = StudioPathInfoManager.Instance.ApplicationDataDirectory + "priceInfo.js";
        if (!File.Exists(path))
        {
            Debug.Log("No Price Info File Exist");
            return;
        }

        Debug.Log("Load Price Info");
        priceInfoDic = new Dictionary<string, PriceInfo>();

        var lines = File.ReadAllText(path).Replace("\r", "").Split('\n');
        // The first and last lines are skipped; each line between them must be one record.
        for (var i = 1; i < lines.Length -1; i++)
        {
            var line = lines[i];
            var start = 0;  
            var end = line.IndexOf(':');
            var temp = line.Substring(start, end - start);
            // The key is the text before the first colon, with its first and last characters cut
            // off and quotes removed.
            temp = temp.Substring(1, temp.Length-2).Replace("\"", "");
            start = end + 2 + "itemNo:".Length;
            // The item number ends at the first comma of the whole line; each later field searches
            // from its own start.
            end = line.IndexOf(",");
            var itemNo = line.Substring(start, end - start).Replace("\"", "");

            // Each field starts two characters past the previous delimiter, plus the length of its
            // label.
            start = end + 2 + "colorId:".Length;
            end = line.IndexOf(",", start);
            var colorId = line.Substring(start, end - start).Replace("\"", "");

            start = end + 2 + "p100:".Length;
            end = line.IndexOf(",", start);
            var p100 = line.Substring(start, end - start).Replace("\"", "");

            start = end + 2 + "p500:".Length;
            end = line.IndexOf(",", start);
            var p500 = line.Substring(start, end - start).Replace("\"", "");

            start = end + 2 + "p1000:".Length;
            end = line.IndexOf(",", start);
            var p1000 = line.Substring(start, end - start).Replace("\"", "");

            start = end + 2 + "p10000:".Length;
            end = line.IndexOf("}");
            var p10000 = line.Substring(start, end - start).Replace("\"", "");

            var info = new PriceInfo();
            info.blItemNo = itemNo;
            info.colorId = int.Parse(colorId);
            info.price_100 = float.Parse(p100, CultureInfo.InvariantCulture);
            info.price_500 = float.Parse(p500, CultureInfo.InvariantCulture);
            info.price_1000 = float.Parse(p1000, CultureInfo.InvariantCulture);
            info.price_10000 = float.Parse(p10000, CultureInfo.InvariantCulture);
            // A repeated key throws ArgumentException and a failed number parse throws
            // FormatException; either stops loading with the dictionary partly filled.
            priceInfoDic.Add(temp, info);
        }
        Debug.Log("Completed Loading Price Info: "+ priceInfoDic.Count);
    }
}
