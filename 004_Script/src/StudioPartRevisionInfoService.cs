/*
 * Loads a tab-separated revision history of part transforms and answers, for a given part database
 * version, which accumulated transform each changed part file needs. Initialize prefers the last
 * history file found among the sorted new-parts update folders over the app data copy. It parses
 * each line into a RevisionInfo and skips lines that fail. GetTransformDictionary combines all
 * revisions newer than the requested version and caches the result per version. Lookups made
 * before a history file loads see an empty list and cache empty results; a later successful
 * Initialize clears that cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Script.Services;
using Script.Supports;
using UnityEngine;
using StudioPath = Script.Supports.StudioPath;

public class StudioPartRevisionInfoService : IStudioPartRevisionInfoService
{
    public const string RevisionHistoryFileName = "StudioPartRevisionHistory_v2.txt";
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
    private readonly IFileSystemService _fileSystemService;
    private readonly string _appDataDirectoryPath;

    /// <summary>
    /// Holds revisions in file order, which sets the order their transforms are combined.
    /// </summary>
    private List<RevisionInfo> _revisionInfoList = new List<RevisionInfo>();
    /// <summary>
    /// Keyed by part DB version; each value is the same dictionary object handed to callers, so any
    /// caller edits persist in the cache.
    /// </summary>
    private Dictionary<int, Dictionary<string, Matrix4x4>> _cachedVersionToTransformDic = new Dictionary<int, Dictionary<string, Matrix4x4>>();

    public StudioPartRevisionInfoService(INewPartsUpdatePathList newPartsUpdatePathList,
                                         IFileSystemService fileSystemService, 
                                         StudioPath.AppDirectory appDataDirectory)
    {
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _fileSystemService = fileSystemService;
        _appDataDirectoryPath = appDataDirectory.Path;
    }
    
    public void Initialize()
    {
        // The app data copy is the fallback when no update folder has its own history file.
        string revisionHistoryFilePath = Path.Combine(_appDataDirectoryPath, RevisionHistoryFileName);
        
        if (_newPartsUpdatePathList.HasUpdatesDirectory )
        {
            var newlyAdded = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
            // Every match overwrites the path, so the last folder in the sorted list that holds
            // the file wins.
            foreach(var s in newlyAdded)
            {
                string curPath = Path.Combine(s, RevisionHistoryFileName);
                if (_fileSystemService.FileExists(curPath))
                {
                    revisionHistoryFilePath = curPath;
                }
            }
        }

        // Returning here leaves any previously loaded revisions and cached dictionaries as they
        // were.
        if (!_fileSystemService.FileExists(revisionHistoryFilePath))
            return;

        _revisionInfoList.Clear();
        _cachedVersionToTransformDic.Clear();
        foreach (string line in _fileSystemService.ReadAllLines(revisionHistoryFilePath))
        {
            try
            {
                // A bad line is logged and skipped, and the remaining lines still load.
                _revisionInfoList.Add(ParseRevisionInfo(line));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // line format -> filename px py pz rotateX rotateY rotateZ DBVersion 
    private RevisionInfo ParseRevisionInfo(string line)
    {
        // Needs at least eight tab-separated tokens; fewer throws, which Initialize catches.
        // float.Parse uses the invariant culture.
        string[] tokens = line.Split('\t');
        // Scale is fixed at one, so each revision carries only a translation and an Euler
        // rotation.
        var matrix =  Matrix4x4.TRS(new Vector3(float.Parse(tokens[1], CultureInfo.InvariantCulture), float.Parse(tokens[2], CultureInfo.InvariantCulture), float.Parse(tokens[3], CultureInfo.InvariantCulture)), 
                                    Quaternion.Euler(float.Parse(tokens[4], CultureInfo.InvariantCulture), float.Parse(tokens[5], CultureInfo.InvariantCulture), float.Parse(tokens[6], CultureInfo.InvariantCulture)), 
                                    Vector3.one);

        return new RevisionInfo
        {
            Filename = tokens[0],
            Transform = matrix,
            PartDBVersion = int.Parse(tokens[7])
        };
    }

    /// <summary>
    /// Builds the dictionary on the first call for a version and returns that same cached object on
    /// every later call for it.
    /// </summary>
    public Dictionary<string, Matrix4x4> GetTransformDictionary(int partDBVersion)
    {
        Dictionary<string, Matrix4x4> outputTransformDic;
        if (!_cachedVersionToTransformDic.TryGetValue(partDBVersion, out outputTransformDic))
        {
            outputTransformDic = new Dictionary<string, Matrix4x4>();
            _cachedVersionToTransformDic[partDBVersion] = outputTransformDic;
            
            // Version 0 gets an empty dictionary, which is cached like any other.
            if (partDBVersion == 0)
                return outputTransformDic;  // we return an empty dictionary if partDBVersion = 0
            
            foreach (RevisionInfo revisionInfo in _revisionInfoList)
            {
                // Only revisions strictly newer than the requested version apply; a part saved at
                // version 5 ignores revisions at 5 and below.
                if (revisionInfo.PartDBVersion > partDBVersion)
                {
                    Matrix4x4 currentSavedTransform;
                    // apply the saved translation on top of the previous translations
                    if (outputTransformDic.TryGetValue(revisionInfo.Filename, out currentSavedTransform))
                    {
                        // Later lines multiply on the left: revisions at 6 (T6) and then 7 (T7)
                        // for the same file give T7 * T6, so T6 acts on a point first.
                        currentSavedTransform = revisionInfo.Transform * currentSavedTransform;
                    }
                    else
                    {
                        currentSavedTransform = revisionInfo.Transform;
                    }
                    outputTransformDic[revisionInfo.Filename] = currentSavedTransform;
                }
            }
        }
        return outputTransformDic;
    }
}
