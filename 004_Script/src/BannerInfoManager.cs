/*
 * Keeps a list of banners in step between a local cache directory and a remote text file, and
 * derives the subset to display. After injection, Initialize reads the cache directory from the
 * path object and loads the cached bannerInfo.txt. It then fetches the remote copy, downloads
 * missing images into the img subfolder, deletes images of banners no longer listed remotely,
 * rewrites the cache file and rebuilds the filtered list. Both files use the same format, one
 * tagged line per field, which BannerInfo.ToString writes and parseBannerInfoToList reads.
 */
using Script.Patcher;
using System;
using System.Collections.Generic;
using Studio.Common;
using Studio.Common.Path;
using UnityEngine;
using Zenject;


/// <summary>
/// One banner entry. Equality and hashing use name only, so list lookups such as Contains match
/// banners by name whatever their other fields hold.
/// </summary>
public class BannerInfo
{
    public string name { get; set; }
    public string linkURL { get; set; }
    public string imageURL { get; set; }
    public string buttonText { get; set; }
    public string label { get; set; }
    public string displayingMode { get; set; }
    public string imagePath { get; set; }
    public int value { get; set; }
    
    /// <summary>
    /// cache the bytes to be used after from downloaded
    /// </summary>
    public byte[] CachedImageBytes { get; set; }
    public Texture2D CachedTexture2D { get; set; }


    /// <summary>
    /// Writes the tagged-line format that parseBannerInfoToList reads, with each tag digit followed
    /// by a space so that the parser's Substring(2) recovers the value. imagePath and the cached
    /// image data are not written.
    /// </summary>
    public override string ToString()
    {
        return $"0 {name}\r\n" +
               $"1 {linkURL}\r\n" +
               $"2 {imageURL}\r\n" +
               $"3 {buttonText}\r\n" +
               $"4 {value}\r\n" +
               $"5 {label}\r\n"+ 
               $"6 {displayingMode}\r\n";
    }

    public override bool Equals(object obj)
    {
        return name.Equals(((BannerInfo) obj).name);
    }
    public override int GetHashCode()
    {
        return name.GetHashCode();
    }
}

public class BannerInfoManager : IInitializable, IValidatable
{
    /// <summary>
    /// 从远端拉取的bannerInfo列表
    /// </summary>
    public List<BannerInfo> BannerInfoList { get; private set; } = new List<BannerInfo>();
    /// <summary>
    /// 经过数值和 NPS 的 Banner 列表
    /// </summary>
    public List<BannerInfo> FilteredBannerInfoList { get; private set; } = new List<BannerInfo>();
    
    /// <summary>
    /// bannerInfo的本地存储目录
    /// </summary>
    private string BannerInfoDir;

    private DynamicPathBase _cachedBannerInfo;

    
    private Preferences _preferences;
    
    private const string k_InjectedPathError = "Path Asset has not been configured in the project: ";

    
    /// <summary>
    /// Only stores the path object; its Path is read later in Initialize, and a missing path object
    /// is reported by Validate rather than here.
    /// </summary>
    private BannerInfoManager(DynamicPathBase cachedBannerInfo)
    {
        _cachedBannerInfo = cachedBannerInfo;
    }
    
    /// <summary>
    /// 构造函数
    /// </summary>
    [Inject]
    public void Init(Preferences preferences)
    {
        _preferences = preferences;
    }
    /// <summary>
    /// 实例化
    /// </summary>
    public void Initialize()
    {
        // Init must have run before this, because the filtering at the end of init reads
        // _preferences.
        BannerInfoDir = _cachedBannerInfo.Path;
        init();
    }

    public void Validate()
    {
        if (_cachedBannerInfo == null)
            throw new ZenjectException(k_InjectedPathError + "BannerInfoDirectory");
    }
    
    /// <summary>
    /// 初始化：更新bannerinfo列表，下载所需的图片
    /// </summary>
    private void init()
    {
        // 创建banner info本地存储位置
        if (!System.IO.Directory.Exists(BannerInfoDir))
        {
            System.IO.Directory.CreateDirectory(BannerInfoDir);
        }
        
        // banner的本地列表是否为空
        List<BannerInfo> localBannerInfo = new List<BannerInfo>();
        string localImageDir = System.IO.Path.Combine(BannerInfoDir, "img");
        if (!System.IO.Directory.Exists(localImageDir))
        {
            System.IO.Directory.CreateDirectory(localImageDir);
        }
        string localBannerInfoFile = System.IO.Path.Combine(BannerInfoDir, "bannerInfo.txt");
        if (System.IO.File.Exists(localBannerInfoFile))
        {
            string localText = System.IO.File.ReadAllText(localBannerInfoFile);
            localBannerInfo = parseBannerInfoToList(localText);
        }


        // The cached list is exposed right away. It therefore stays in place when the remote file
        // cannot be fetched or is empty, since the method then returns before rewriting the cache
        // or rebuilding the filtered list.
        BannerInfoList = localBannerInfo;
        
        foreach (var banner in localBannerInfo)
        {
            banner.imagePath = ResolveImagePath(localImageDir, banner.name);
        }

        string remoteBannerInfoText = NetworkRepository.Instance.getString("/Banner/bannerInfo.txt");
        if (string.IsNullOrEmpty(remoteBannerInfoText))
        {
            return;
        }

        List<BannerInfo> remoteBannerInfo = parseBannerInfoToList(remoteBannerInfoText);

        if (remoteBannerInfo.Count == 0)
        {
            BannerInfoList.Clear();
        }
        // 并不需要保存本地的图片等
        foreach (var banner in remoteBannerInfo)
        {
            // An image is downloaded only when no file with the banner's name exists yet. A name
            // that resolves outside the image folder yields no path and no download, and a failed
            // download leaves imagePath null.
            banner.imagePath = ResolveImagePath(localImageDir, banner.name);
            if (banner.imagePath != null && !System.IO.File.Exists(banner.imagePath))
            {
                if (!NetworkRepository.DownloadFileSync(banner.imageURL, banner.imagePath))
                {
                    banner.imagePath = null;
                }
            }
        }

        // Contains compares by name, so a cached banner named, for example, "spring" that is
        // absent from the remote list has its image file removed, while images of banners still
        // listed are kept.
        foreach (var banner in localBannerInfo)
        {
            if (!remoteBannerInfo.Contains(banner))
            {
                banner.imagePath = ResolveImagePath(localImageDir, banner.name);
                if (banner.imagePath != null && System.IO.File.Exists(banner.imagePath))
                {
                    System.IO.File.Delete(banner.imagePath);
                }
            }
        }
        
        // The remote list replaces the cached one and is written back, so the next start-up sees
        // it even without network.
        BannerInfoList = remoteBannerInfo;
        WriteToCachedFile();
        UpdateFilterBannerList();
    }

    /// <summary>
    /// 返回图片目录内的图片路径，若名称指向目录之外则返回 null
    /// </summary>
    private static string ResolveImagePath(string imageDir, string name)
    {
        // Combines the name with the folder and resolves both to absolute paths. The base gets
        // exactly one trailing separator so that a sibling folder named img2 does not pass the
        // prefix test for img, and a name like ../x.png that resolves above the folder gives null.
        // The combined, unresolved path is what gets returned.
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        string combined = System.IO.Path.Combine(imageDir, name);
        string baseDir = System.IO.Path.GetFullPath(imageDir)
            .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
            + System.IO.Path.DirectorySeparatorChar;
        string fullPath = System.IO.Path.GetFullPath(combined);
        if (!fullPath.StartsWith(baseDir, StringComparison.Ordinal))
        {
            return null;
        }
        return combined;
    }

    /// <summary>
    /// 将bannerInfoList内容写入文本中，用于记录bannerInfo内容
    /// </summary>
    public void WriteToCachedFile()
    {
        string filePath = System.IO.Path.Combine(BannerInfoDir, "bannerInfo.txt");
        try
        {
            // The file is truncated first and each banner is then appended, so a failure partway
            // leaves only the earlier entries; any exception is logged and not rethrown.
            System.IO.File.WriteAllText(filePath, "");
            foreach (var info in BannerInfoList)
            {
                System.IO.File.AppendAllText(filePath, info.ToString());
            }
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
        }
    }

    /// <summary>
    /// 更新经过过滤之后的bannerList
    /// </summary>
    public void UpdateFilterBannerList()
    {
        if (FilteredBannerInfoList == null)
        {
            FilteredBannerInfoList = new List<BannerInfo>();
        }
        else
        {
            FilteredBannerInfoList.Clear();            
        }
        
        foreach (var bannerInfo in BannerInfoList)
        {
            // Entries keep their BannerInfoList order. A value of 0 hides a banner, while a
            // missing or unparsable value line counts as 1 in the parser.
            if(bannerInfo == null || bannerInfo.value == 0)
                continue;
            // displayingMode was lower-cased during parsing, so "NPS" in the file matches too.
            // _preferences must be non-null here.
            if (bannerInfo.displayingMode == "nps" && !_preferences.NPSConfig.IsShowInvitationBanner)
            {
                continue;                
            }
            FilteredBannerInfoList.Add(bannerInfo);
        }

    }
    
    /// <summary>
    /// 将远端返回的字符串转换为BannerInfo信息内容
    /// </summary>
    /// <param name="infoString"></param>
    /// <returns></returns>
    private List<BannerInfo> parseBannerInfoToList(string infoString)
    {
        List<BannerInfo> bannerInfoList = new List<BannerInfo>();
        if (string.IsNullOrEmpty(infoString))
        {
            return bannerInfoList;
        }
        
        // Carriage returns are dropped so that files with \r\n and with \n split into the same
        // lines. A line starting with 0 opens a new banner and flushes the previous one; lines
        // tagged 1 to 6 fill fields of the current banner, a later duplicate overwrites an earlier
        // one, and unrecognised lines are ignored.
        string[] lineArray = infoString.Replace("\r", "").Split('\n');
        string lineTag = null;
        string name = null;
        string linkURL = null;
        string imageURL = null;
        string buttonContent = null;
        string label = null;
        string displayingMode =  null;
        
        // Defaults to 1 so that a banner with no 4 line still passes UpdateFilterBannerList.
        int value = 1;

        for (var i = 0; i < lineArray.Length; i++)
        {
            lineTag = lineArray[i].Trim();
            // Example: the lines "0 a", "4 3", "0 b" produce banner a with value 3, then start b
            // with every field reset and value 1. Fields read before the first 0 line are
            // discarded by this same reset.
            if (lineTag.StartsWith("0"))
            {
                if (name != null)
                {
                    BannerInfo bannerInfo = new BannerInfo();
                    bannerInfo.name = name;
                    bannerInfo.linkURL = linkURL;
                    bannerInfo.imageURL = imageURL;
                    bannerInfo.buttonText = buttonContent;
                    bannerInfo.value = value;
                    bannerInfo.label = label;
                    bannerInfo.displayingMode = displayingMode;
                    bannerInfoList.Add(bannerInfo);
                }
                
                name = lineTag.Substring(2);
                displayingMode = null;
                buttonContent = null;
                imageURL = null;
                linkURL = null;
                label = null;
                value = 1;
            }
            else if (lineTag.StartsWith("1") && lineTag.Length > 2)
            {
                linkURL = lineTag.Substring(2);
            }
            else if (lineTag.StartsWith("2") && lineTag.Length > 2)
            {
                imageURL = lineTag.Substring(2);
            }
            else if (lineTag.StartsWith("3") && lineTag.Length > 2)
            {
                buttonContent = lineTag.Substring(2);
            }
            else if (lineTag.StartsWith("4") && lineTag.Length > 2)
            {
                // TryParse sets value to 0 on failure, so it is put back to the default of 1. For
                // example, "4 abc" gives 1, while "4 0" gives 0 and hides the banner.
                if (!Int32.TryParse(lineTag.Substring(2), out value))
                {
                    value = 1;
                }
            }
            else if (lineTag.StartsWith("5") && lineTag.Length > 2)
            {
                label = lineTag.Substring(2);
            }
            else if (lineTag.StartsWith("6") && lineTag.Length > 2)
            {
                displayingMode = lineTag.Substring(2);
                if (displayingMode != null)
                {
                    displayingMode = displayingMode.ToLower();
                }
            }
        }
        
        // The last banner has no following 0 line to flush it, so it is added here.
        if (name != null)
        {
            BannerInfo bannerInfo = new BannerInfo();
            bannerInfo.name = name;
            bannerInfo.linkURL = linkURL;
            bannerInfo.imageURL = imageURL;
            bannerInfo.buttonText = buttonContent;
            bannerInfo.label = label;
            bannerInfo.value = value;
            bannerInfo.displayingMode = displayingMode;
            bannerInfoList.Add(bannerInfo);
        }
        
        return bannerInfoList;
    }
}
