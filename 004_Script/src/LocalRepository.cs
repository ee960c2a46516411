/*
 * Loads the client's version record and a parts database version number when the dependency
 * container initializes this object, and publishes them through the static Instance. Initialize
 * sets Instance and calls ReloadVersionInfo. That call reads the version file into
 * ClientVersionInfo and combines version.txt under _lDrawHomeDirectory with the history.txt
 * entries under _newPartsDirectory into PartsDBVersion. Dispose clears Instance. UpdateVersionInfo
 * writes a record back to the file that getVersionInfo reads.
 */
using Script.Patcher;
using Script.Services;
using Script.Supports.StudioPath;
using Studio.Common.Path;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenject;

public class LocalRepository : IInitializable, IDisposable, IStudioVersionInfoService
{
    public static LocalRepository Instance { get; private set; }

    public const string NewPartsUpdateHistoryFileName = "history.txt";
    public const string EditorVersionName = "Editor";

    private readonly IFileSystemService _fileSystemService;
    private readonly string _lDrawHomeDirectory;
    private readonly string _localVersionInfoPath;
    private readonly string _newPartsDirectory;

    public LocalRepository(DynamicPathBase localVersionInfoPath, LDrawHomeDirectory lDrawHomeDirectory,
        NewPartsDirectory newPartsDirectory, IFileSystemService fileSystemService)
    {
        _localVersionInfoPath = localVersionInfoPath.Path;
        _lDrawHomeDirectory = lDrawHomeDirectory.Path;
        _newPartsDirectory = newPartsDirectory.Path;
        _fileSystemService = fileSystemService;
    }

    public VersionInfoForClient ClientVersionInfo { get; set; }
    public int PartsDBVersion { get; private set; }

    /// <summary>
    /// Returns null both when the file is absent and when parseString reports failure, so callers
    /// cannot tell the two cases apart.
    /// </summary>
    public VersionInfoForClient getVersionInfo()
    {
        if (File.Exists(_localVersionInfoPath) == false)
        {
            return null;
        }

        string str = File.ReadAllText(_localVersionInfoPath);

        var info = new VersionInfoForClient();
        if (info.parseString(str) == false)
            return null;

        return info;
    }

    /// <summary>
    /// Write errors, including a null versionInfo, are logged rather than thrown, so the caller
    /// gets no signal of failure.
    /// </summary>
    public void UpdateVersionInfo(VersionInfoForClient versionInfo)
    {
        try
        {
            File.WriteAllText(_localVersionInfoPath, versionInfo.write());
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// A missing history file yields an empty list, which leaves the embedded number unchanged in
    /// ReadPartsDBVersion.
    /// </summary>
    private List<UpdateInfo> GetCachedNewPartsUpdateInfoList()
    {
        var path = Path.Combine(_newPartsDirectory, NewPartsUpdateHistoryFileName);
        if (!_fileSystemService.FileExists(path))
        {
            return new List<UpdateInfo>();
        }

        var lines = (_fileSystemService.ReadAllLines(path));

        return ParseUpdateInfoLines(lines);
    }

    /// <summary>
    /// Lines starting with // count as comments, and lines that UpdateInfo.FromLine turns into null
    /// are dropped.
    /// </summary>
    private List<UpdateInfo> ParseUpdateInfoLines(string[] lines)
    {
        return lines.Where(l => !l.StartsWith("//"))
            .Select(UpdateInfo.FromLine)
            .Where(u => u != null)
            .ToList();
    }

    /// <summary>
    /// Takes the highest of the embedded number and every history entry's VersionNo. For example,
    /// version.txt holding 12 with entries 13 and 15 gives 15, and with no usable source the result
    /// is -1.
    /// </summary>
    private int ReadPartsDBVersion()
    {
        var version = ReadEmbeddedPartsDBVersion();

        var updateInfos = GetCachedNewPartsUpdateInfoList();
        foreach (var updateInfo in updateInfos)
        {
            if (updateInfo.VersionNo > version)
                version = updateInfo.VersionNo;
        }

        return version;
    }

    /// <summary>
    /// Returns -1 when version.txt is missing or its text does not parse as an integer; the parse
    /// error is logged.
    /// </summary>
    private int ReadEmbeddedPartsDBVersion()
    {
        try
        {
            var path = Path.Combine(_lDrawHomeDirectory, @"version.txt");

            if (_fileSystemService.FileExists(path))
                return int.Parse(_fileSystemService.ReadAllText(path));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        return -1;
    }

    public void ReloadVersionInfo()
    {
        ClientVersionInfo = getVersionInfo();
        PartsDBVersion = ReadPartsDBVersion();
    }

    public void Initialize()
    {
        Instance = this;
        ReloadVersionInfo();
    }

    public void Dispose()
    {
        Instance = null;
    }
}
