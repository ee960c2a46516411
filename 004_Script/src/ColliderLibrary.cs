/*
 * Finds and caches collision shapes for part models, loading their collider files in the
 * background. The constructor builds a name-to-path index from the LDraw collider folder, the
 * update folders and the custom collider folder. It also starts a loader thread whose callback
 * fills the shared cache. isColliderForModelLoaded resolves a model name and queues a read if
 * needed. It returns false until ProcessFileCallback stores the parsed shapes, after which
 * getColliderForModel returns them. The cache and pending set are shared with the loader callback
 * and guarded by syncRoot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Zenject;

public class ColliderLibrary : IInitializable, IDisposable
{
    public const string ColliderDirectoryName = "collider";
    private string _customColliderPath;

    private Script.Services.IFileSystemService _fileSystemService;
    private string _ldrawHomeDirectory;
    private Script.Supports.INewPartsUpdatePathList _newPartsUpdatePathList;

    /// <summary>
    /// Runs the loader's doWork loop; it is started in the constructor and stopped only through
    /// terminate.
    /// </summary>
    private Thread colliderLoaderThread;

    /// <summary>
    /// Keys are lowercased ".col" names; a null value marks a model already resolved as having no
    /// collider file, so it is not requested again.
    /// </summary>
    private Dictionary<string, List<ICollider>> loadedColliderMap;

    public Dictionary<string, List<ICollider>> loadedCustomColliderMap;

    private StringLoader<ColliderLoadRequestData> loaderThread;
    private Dictionary<string, string> nameToPathMap;

    /// <summary>
    /// Names whose file read has been queued but not yet finished; it stops the same file from
    /// being requested twice.
    /// </summary>
    private Dictionary<string, bool> waitToLoadMap;

    public ColliderLibrary(Script.Supports.StudioPath.CustomColliderDirectory customColliderDirectoryPath,
        Script.Supports.StudioPath.LDrawHomeDirectory lDrawHomeDirectory, Script.Services.IFileSystemService fileSystemService,
        Script.Supports.INewPartsUpdatePathList newPartsUpdatePathList)
    {
        _fileSystemService = fileSystemService;
        loadedColliderMap = new Dictionary<string, List<ICollider>>();
        loadedCustomColliderMap = new Dictionary<string, List<ICollider>>();
        _customColliderPath = customColliderDirectoryPath.Path;

        _ldrawHomeDirectory = lDrawHomeDirectory.Path;
        _newPartsUpdatePathList = newPartsUpdatePathList;

        waitToLoadMap = new Dictionary<string, bool>();
        // ProcessFileCallback is handed to the loader, which reports each finished read with its
        // request key and text.
        loaderThread = new StringLoader<ColliderLoadRequestData>(ProcessFileCallback);
        colliderLoaderThread = new Thread(loaderThread.doWork);
        colliderLoaderThread.Start();

        // Built eagerly here; later callers rebuild it only if it is still null.
        initModelNameToPathMap();
    }

    /// <summary>
    /// Static, so every instance shares one lock for loadedColliderMap and waitToLoadMap.
    /// </summary>
    private static object syncRoot = new object();

    public static ColliderLibrary Instance { get; private set; }

    public Dictionary<string, List<ICollider>> LoadedColliderMap
    {
        get
        {
            // The lock covers only fetching the reference; the dictionary returned is the live
            // cache, not a copy.
            lock (syncRoot)
            {
                return loadedColliderMap;
            }
        }
    }

    public void terminate()
    {
        loaderThread.terminate();
    }

    public void clear()
    {
        lock (syncRoot)
        {
            loadedColliderMap.Clear();
        }

        // The custom map is cleared outside syncRoot.
        loadedCustomColliderMap.Clear();
    }

    public List<ICollider> getColliderForPart(LDrawPart part)
    {
        return getColliderForModel(part.Model);
    }


    public List<ICollider> getColliderForModel(LDrawModel model)
    {
        if (model == null) return null;
        if (model.FileName == null) return null;

        // Resolves the part to the name whose collider file is used. Mapping entries are followed
        // through baseStudioItemNo until an entry is its own base, and the last entry's
        // ldrawItemNo replaces the name. For example, "3001.DAT" with no mapping becomes
        // "3001.col".
        var mappingInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(model.FileName);

        var modelName = model.FileName.ToLower();
        if (mappingInfo != null)
        {
            var temp = mappingInfo;
            while (temp != null && !temp.studioItemNo.Equals(temp.baseStudioItemNo))
            {
                temp = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(temp.baseStudioItemNo);
                if (temp != null)
                    modelName = temp.ldrawItemNo;
            }
        }

        if (modelName.EndsWith(".dat")) modelName = modelName.Replace(".dat", ".col");
        List<ICollider> list = null;
        lock (syncRoot)
        {
            // A null entry, or a missing one, falls through to the custom map, so a custom
            // collider can serve a model that has no normal collider.
            if (!loadedColliderMap.TryGetValue(modelName, out list) || list == null)
                loadedCustomColliderMap.TryGetValue(modelName, out list);
        }

        return list;
    }

    public string GetFilePathForModelName(string modelName)
    {
        if (nameToPathMap == null) initModelNameToPathMap();
        // TryGetValue overwrites this with null on a miss, so callers get null, not an empty
        // string, for unknown names. For example, "3001.dat" and "3001" are both looked up as
        // "3001.col".
        var filePath = "";
        var modifiedModelName = modelName.Replace(".dat", ".col");
        if (!modifiedModelName.EndsWith(".col")) modifiedModelName += ".col";
        nameToPathMap.TryGetValue(modifiedModelName, out filePath);
        return filePath;
    }

    private void initModelNameToPathMap()
    {
        nameToPathMap = new Dictionary<string, string>();
        var lDrawColliderHomePath = Path.Combine(_ldrawHomeDirectory, ColliderDirectoryName);
        if (_fileSystemService.DirectoryExists(lDrawColliderHomePath))
        {
            var filePathList = _fileSystemService.EnumerateFiles(lDrawColliderHomePath);
            foreach (var file in filePathList)
            {
                var fileName = LDrawPathLibrary.extractFileNameFromPath(file.Replace("\\", "/").Trim());
                // Add is used here, while update folders below use the indexer. Update files
                // therefore replace base entries, and later folders in the sorted list win.
                nameToPathMap.Add(fileName, file.Replace("\\", "/").Trim());
            }
        }

        if (_newPartsUpdatePathList.HasUpdatesDirectory == true)
        {
            var pathList = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
            foreach (var path in pathList)
            {
                var updateColliderDirectory = Path.Combine(path, ColliderDirectoryName);
                if (_fileSystemService.DirectoryExists(updateColliderDirectory))
                {
                    var filePathList = _fileSystemService.EnumerateFiles(updateColliderDirectory);
                    foreach (var file in filePathList)
                    {
                        var fileName = LDrawPathLibrary.extractFileNameFromPath(file.Replace("\\", "/").Trim());
                        nameToPathMap[fileName] = file.Replace("\\", "/").Trim();
                    }
                }
            }
        }

        // Custom files are added last and never replace an existing name, so the base and update
        // folders take precedence.
        ReadCustomCollider();
    }

    /// <summary>
    /// Returns true when shapes are cached or the model has no collider file. It returns false
    /// while a read is pending or was just queued. Callers poll until it returns true and then call
    /// getColliderForModel.
    /// </summary>
    public bool isColliderForModelLoaded(string modelFileName)
    {
        if (modelFileName == null) return true;
        var modelName = modelFileName.ToLower();
        var mappingInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(modelFileName);
        if (mappingInfo != null)
        {
            // Walks the whole base mapping chain, as getColliderForModel does.
            var temp = mappingInfo;
            while (temp != null && !temp.studioItemNo.Equals(temp.baseStudioItemNo))
            {
                temp = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(temp.baseStudioItemNo);
                if (temp != null)
                    modelName = temp.ldrawItemNo;
            }
        }

        // The check below runs against the same ".col" key format that ProcessFileCallback stores
        // under.
        if (modelName.EndsWith(".dat")) modelName = modelName.Replace(".dat", ".col");

        lock (syncRoot)
        {
            if (loadedColliderMap.ContainsKey(modelName))
                return true;

            if (waitToLoadMap.ContainsKey(modelName))
                return false;
        }

        string path;
        if (nameToPathMap == null) initModelNameToPathMap();

        if (nameToPathMap.TryGetValue(modelName, out path))
        {
            lock (syncRoot)
            { 
                waitToLoadMap.Add(modelName, true);
            }

            ColliderLoadRequestData requestData;
            requestData.Key = modelName;
            // From here the result arrives only through ProcessFileCallback, which removes the
            // waitToLoadMap entry.
            loaderThread.readAllLines(path, in requestData);
        }
        else
        {
            lock (syncRoot)
            {
                // No file is known for the name, so a null entry is cached and later calls return
                // true at once.
                loadedColliderMap.Add(modelName, null);
                return true;
            }
        }

        return false;
    }

    private void ProcessFileCallback(in ColliderLoadRequestData request, string data)
    {
        var modelName = request.Key;
        // Null data is cached as a null entry, the same as a model with no file.
        if (data == null)
        {
            lock (syncRoot)
            {
                loadedColliderMap.Add(modelName, null);
                waitToLoadMap.Remove(modelName);
            }
        }
        else
        {
            // Each line is parsed on its own. Lines that yield no shape, and connectivity entries,
            // are dropped, so the list holds only collision shapes.
            var lists = data.Split('\n');
            var colliderList = new List<ICollider>();
            for (var i = 0; i < lists.Length; i++)
            {
                var colliderShape = Connectivity.parseCollider(lists[i]);
                if (colliderShape != null && colliderShape.PhysicsType != PhysicalT.Connectivity)
                    colliderList.Add(colliderShape as ICollider);
            }

            lock (syncRoot)
            {
                loadedColliderMap.Add(modelName, colliderList);
                waitToLoadMap.Remove(modelName);
            }
        }
    }

    public void ReadCustomCollider()
    {
        if (nameToPathMap == null) return;

        var path = _customColliderPath;

        if (Directory.Exists(path))
        {
            var list = Directory.GetFiles(path);
            foreach (var file in list)
            {
                var fileName = LDrawPathLibrary.extractFileNameFromPath(file.Replace("\\", "/").Trim()).ToLower();

                // Names beginning with "." are skipped. Names are lowercased to match the
                // lowercased keys used in lookups.
                if (!fileName.StartsWith("."))
                    if (!nameToPathMap.ContainsKey(fileName))
                        nameToPathMap.Add(fileName, file.Replace("\\", "/").Trim());
            }
        }
    }

    public byte[] ReadCustomCollider(string filename)
    {
        // Any other extension is replaced, so "abc.dat" becomes "abc.col". The name is appended
        // directly to the custom folder path. Returns null when no such file exists.
        if (!filename.EndsWith(".col")) filename = Path.GetFileNameWithoutExtension(filename) + ".col";
        var finalFilePath = _customColliderPath + filename;
        if (File.Exists(finalFilePath)) return File.ReadAllBytes(finalFilePath);
        return null;
    }

    public void Initialize()
    {
        // Zenject calls this after construction, making the bound instance reachable through the
        // static Instance. Dispose clears it again.
        Instance = this;
    }

    public void Dispose()
    {
        Instance = null;
    }

    private struct ColliderLoadRequestData
    {
        /// <summary>
        /// Lowercased ".col" name under which the loaded shapes are cached.
        /// </summary>
        public string Key;
    }
}
