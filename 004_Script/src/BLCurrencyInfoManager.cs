/*
 * Loads currency records from a text file in the application data directory and keeps three views
 * of them: by id, by name, and a list sorted by name. The lazily created instance runs loadData
 * from its private constructor. loadData can be called again and replaces all three collections,
 * so references taken earlier keep the old data. When the file is missing, the collections stay
 * empty and every lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Script.Services;
using UnityEngine;

public class CurrencyInfo
{
    public int id;
    public string code;
    public string name;
    public float exRate;
}

public class BLCurrencyInfoManager
{
    static BLCurrencyInfoManager _instance;

    public static BLCurrencyInfoManager Instacne
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BLCurrencyInfoManager();
            }

            return _instance;
        }
    }

    private readonly FileSystemService _fileSystemService;

    Dictionary<int, CurrencyInfo> currencyInfoDic;
    Dictionary<string, CurrencyInfo> currencyInfoDicByName;
    List<CurrencyInfo> sortedCurrencyList;

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public CurrencyInfo getCurrencyInfoById(int id)
    {
        if (currencyInfoDic.TryGetValue(id, out CurrencyInfo currencyInfo))
        {
            return currencyInfo;
        }

        return null;
    }

    /// <summary>
    /// A null name makes the dictionary throw ArgumentNullException rather than return null.
    /// </summary>
    public CurrencyInfo getCurrencyInfoByName(string name)
    {
        if (currencyInfoDicByName.TryGetValue(name, out CurrencyInfo currencyInfo))
        {
            return currencyInfo;
        }

        return null;
    }

    public ICollection<CurrencyInfo> getCurrencyInfos()
    {
        // Returns the internal list itself, so changes made through it alter the manager's list
        // until the next loadData.
        return sortedCurrencyList;
    }

    private BLCurrencyInfoManager()
    {
        _fileSystemService = FileSystemService.Instance;
        loadData();
    }

    public void loadData()
    {
        currencyInfoDic = new Dictionary<int, CurrencyInfo>();
        currencyInfoDicByName = new Dictionary<string, CurrencyInfo>();
        sortedCurrencyList = new List<CurrencyInfo>();

        var path = StudioPathInfoManager.Instance.ApplicationDataDirectory + "currencyInfo.js";
        if (!_fileSystemService.FileExists(path))
        {
            Debug.Log("No Currency Info File Exist");
            return;
        }

        var lines = _fileSystemService.ReadAllText(path).Replace("\r", "").Split('\n');
        // The first and last lines are skipped; every line between them must hold one record or
        // the parsing below throws.
        for (var i = 1; i < lines.Length - 1; i++)
        {
            var line = lines[i];
            var start = 0;
            var end = line.IndexOf(':');
            // The id is the text before the first colon, with its first and last characters cut
            // off and quotes removed; a line starting "12": gives 12.
            var temp = line.Substring(start, end - start);
            temp = temp.Substring(1, temp.Length - 2).Replace("\"", "");
            var id = int.Parse(temp);

            // Skips the colon, one more character and the label; the value ends one character
            // before "name".
            start = end + 2 + "code:".Length;
            end = line.IndexOf("name");
            var code = line.Substring(start, end - start - 1).Replace("\"", "");

            start = end + "name:".Length;
            end = line.IndexOf("exRate");
            var name = line.Substring(start, end - start - 1).Replace("\"", "");

            start = end + "exRate:".Length;
            end = line.IndexOf("}");
            // Invariant culture makes '.' the decimal separator whatever the system locale.
            var exRate = float.Parse(line.Substring(start, end - start - 1).Replace("\"", ""), CultureInfo.InvariantCulture);

            var info = new CurrencyInfo();
            info.id = id;
            info.code = code;
            info.name = name;
            info.exRate = exRate;

            currencyInfoDic.Add(id, info);
            // A repeated id or name makes Add throw ArgumentException, leaving the collections
            // partly filled.
            currencyInfoDicByName.Add(name, info);
            sortedCurrencyList.Add(info);
        }

        // string.CompareTo orders names by the current culture's rules.
        sortedCurrencyList.Sort(delegate(CurrencyInfo x, CurrencyInfo y) { return x.name.CompareTo(y.name); });
    }
}
