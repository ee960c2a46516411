/*
 * Caches parsed LDraw models by lower-cased file name and loads missing ones on a background
 * "Model Loader" thread, while a second thread runs a ModelOptimizer. Callers poll. The first time
 * a name is unknown, isModelLoaded queues a read and returns false. ProcessFileCallback then
 * parses the text and files the result in the full-detail and/or LOD1 dictionary, where a later
 * call finds it. IsModelOptimized builds on isModelLoaded and pushes ready models to the
 * optimizer. Sub-models are searched first and custom models last. The dictionaries and the
 * pending set are guarded by one static lock that the loader callback also takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Script.Services;
using Script.Supports;
using Script.Profiling;
using Unity.Profiling;
using UnityEngine;

public class ModelLibrary : IModelLibrary, IDisposable
{
    /// <summary>
    /// Unity profiler markers; each Auto() scope reports the time of the section it wraps under the
    /// marker's name.
    /// </summary>
    private static readonly ProfilerMarker s_ExcludeExtensionMarker = new(nameof(ModelLibrary) + "." + nameof(ExcludeExtension));
    private static readonly ProfilerMarker s_GetModelForFileNameMarker = new(nameof(ModelLibrary) + ".GetModelForFileName");
    private static readonly ProfilerMarker s_IsModelOptimizedMarker = new(nameof(ModelLibrary) + "." + nameof(IsModelOptimized));
    private static readonly ProfilerMarker s_IsModelLoadedMarker = new(nameof(ModelLibrary) + ".IsModelLoaded");
    private static readonly ProfilerMarker s_DeterminePathMarker = new("Determine Path");
    private static readonly ProfilerMarker s_CreateEmptyModelMarker = new ("Create Empty Model");
    private static readonly ProfilerMarker s_LoadLOD1Marker = new ("Load LOD1");
    private static readonly ProfilerMarker s_SplitIntoLinesMarker = new("Split To Lines");
    private static readonly ProfilerMarker s_GetModelToLowerMarker = new("GetModel ToLower");
    private static readonly ProfilerMarker s_IsModelLoadedToLowerMarker = new("IsModelLoaded ToLower");
    private static readonly ProfilerMarker s_GetModelForFileNameDictLookupMarker = new("GetModelForFileName Dict Lookup");
    private static readonly ProfilerMarker s_IsModelLoadedDictLookupMarker = new("IsModelLoaded Dict Lookup");
    private static readonly ProfilerMarker s_LoadModelCallbackDictLookupMarker = new("Load Model Callback Dict Lookup");
    private static readonly ProfilerMarker s_InstanceMarker = new(nameof(ModelLibrary) + ".Instance");

    /// <summary>
    /// Set by every constructor call, so it refers to the most recently built library and is null
    /// until one is built.
    /// </summary>
    private static ModelLibrary _instance;

    /// <summary>
    /// Static, so every instance and the loader callback share this one lock; it guards the model
    /// dictionaries and the pending set.
    /// </summary>
    private static readonly object syncRoot = new();

    private readonly ILoadedFileService _loadedFileService;

    private bool _isTerminated;

    /// <summary>
    /// Custom models, searched last by getModelForFileName; clearModelLibrary keeps their entries
    /// and only drops cached data, and the whole dictionary can be swapped through
    /// LoadedCustomLDrawModels.
    /// </summary>
    private Dictionary<string, LDrawModel> loadedCustomLDrawModelsDic;

    /// <summary>
    /// Full-detail parts keyed by lower-cased name. A model with no separate LOD1 file, and every
    /// placeholder, is stored here and in the LOD1 dictionary as the same instance.
    /// </summary>
    private Dictionary<string, LDrawModel> loadedLDrawModelsDic;
    private Dictionary<string, LDrawModel> loadedLDrawModelsDic_LOD1;

    /// <summary>
    /// Searched before both part dictionaries, so a sub-model hides a part with the same key.
    /// </summary>
    private Dictionary<string, LDrawModel> loadedSubModelsDic;

    private StringLoader<ModelLoadRequestData> loaderThread;

    private Thread modelLoaderThread;

    private ModelOptimizer modelOptimizer;
    private Thread modelOptimizerThread;

    /// <summary>
    /// Keys whose file read is queued but not yet processed; it stops a polled name from being
    /// queued twice. Only key presence matters, and every value added is true.
    /// </summary>
    private Dictionary<string, bool> waitToLoadedLDrawModelsDic;

    /// <summary>
    /// Starts both worker threads at once; they run until terminate or Dispose sets their stop
    /// flags. ProcessFileCallback is given to the loader as the handler for each readAllLines
    /// request.
    /// </summary>
    public ModelLibrary(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        
        loadedLDrawModelsDic = new Dictionary<string, LDrawModel>();
        loadedSubModelsDic = new Dictionary<string, LDrawModel>();
        loadedCustomLDrawModelsDic = new Dictionary<string, LDrawModel>();
        loadedLDrawModelsDic_LOD1 = new Dictionary<string, LDrawModel>();
        waitToLoadedLDrawModelsDic = new Dictionary<string, bool>();
        loaderThread = new StringLoader<ModelLoadRequestData>(ProcessFileCallback);
        modelLoaderThread = new Thread(loaderThread.doWork);
        modelLoaderThread.Name = "Model Loader";
        modelLoaderThread.Start();
        modelOptimizer = new ModelOptimizer();
        modelOptimizerThread = new Thread(modelOptimizer.DoWork);
        modelOptimizerThread.Name = "Model Optimizer";
        modelOptimizerThread.Start();
        _instance = this;
    }

    public static ModelLibrary Instance
    {
        get 
        {
            using (s_InstanceMarker.Auto())
            {
                return _instance;
            }
        }
    }

    public IReadOnlyDictionary<string, LDrawModel> LoadedSubModels
        => loadedSubModelsDic;

    public Dictionary<string, LDrawModel> LoadedCustomLDrawModels
    {
        get => loadedCustomLDrawModelsDic;
        set => loadedCustomLDrawModelsDic = value;
    }

    /// <summary>
    /// Stores the key as given, while lookups lower-case theirs, so the name should already be
    /// lower case to be found. Dictionary.Add throws if the key is already present.
    /// </summary>
    public void addModelToLOD1Library(string modelFileName, LDrawModel model)
    {
        loadedLDrawModelsDic_LOD1.Add(modelFileName, model);
    }

    /// <summary>
    /// Repeat calls return at once. It only signals the workers and does not wait for either thread
    /// to finish.
    /// </summary>
    public void terminate()
    {
        if (_isTerminated)
            return;
        _isTerminated = true;
        // Both worker loops end once they see their flag.
        loaderThread.terminate();
        modelOptimizer.Terminate();
    }

    /// <summary>
    /// Returns true only for a name that is non-blank after collapsing runs of spaces, has no / or
    /// \, and is not already a sub-model, a custom model or a library part. Example: "my
    /// model.ldr" is checked as "my model.ldr".
    /// </summary>
    public bool isNewFileName(string filename)
    {
        while (filename.Contains("  "))
            filename = filename.Replace("  ", " ");
        if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(filename.Trim()))
            return false;
        if (filename.Contains("/") || filename.Contains("\\"))
            return false;
        // The UTF-8 round trip replaces any lone surrogate character with U+FFFD before the name
        // is checked.
        filename = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(filename));
        if (loadedSubModelsDic.ContainsKey(filename.ToLower()))
            return false;
        if (loadedCustomLDrawModelsDic.ContainsKey(filename.ToLower()))
            return false;
        // A name that resolves to a part file counts as taken even when that part has never been
        // loaded.
        if (LDrawPathLibrary.Instance.getPartPath(filename.ToLower()) != null)
            return false;
        return true;
    }

    /// <summary>
    /// Looks up without loading anything: sub-models first, then the LOD1 or full-detail dictionary
    /// chosen by useLOD1, then custom models. Returns null when none of them has the key;
    /// isModelLoaded is what starts a load.
    /// </summary>
    public LDrawModel getModelForFileName(string modelFileName, bool useLOD1 = false)
    {
        using (s_GetModelForFileNameMarker.Auto())
        {
            if (modelFileName == null)
                return null;

            string key;
            using (s_GetModelToLowerMarker.Auto())
            {
                key = modelFileName.ToLower();
            }
            
            LDrawModel model;
            using (s_GetModelForFileNameDictLookupMarker.Auto())
            lock (syncRoot)
            {
                if (!loadedSubModelsDic.TryGetValue(key, out model))
                {
                    if (useLOD1)
                    {
                        if (!loadedLDrawModelsDic_LOD1.TryGetValue(key, out model) && !loadedCustomLDrawModelsDic.TryGetValue(key, out model))
                            return null;
                    }
                    else if (!loadedLDrawModelsDic.TryGetValue(key, out model) && !loadedCustomLDrawModelsDic.TryGetValue(key, out model))
                        return null;
                }
            }

            return model;
        }
    }


    /// <summary>
    /// Disposes every model before clearing; callers pass only the two part dictionaries.
    /// </summary>
    private void ClearModelDictionary(Dictionary<string, LDrawModel> dictionary)
    {
        foreach (KeyValuePair<string, LDrawModel> keyValuePair in dictionary)
            keyValuePair.Value.Dispose();
        dictionary.Clear();
    }

    /// <summary>
    /// Drops all loaded parts at both detail levels. Custom models stay listed and only free their
    /// cached data, and the sub-models and the pending set are left as they are.
    /// </summary>
    public void clearModelLibrary()
    {
        ClearModelDictionary(loadedLDrawModelsDic);
        ClearModelDictionary(loadedLDrawModelsDic_LOD1);
        foreach (KeyValuePair<string, LDrawModel> loadedCustomLDrawModels in loadedCustomLDrawModelsDic)
            loadedCustomLDrawModels.Value.DisposeCachedData();
    }

    /// <summary>
    /// Removes entries without disposing them, unlike removeSubModel with dispose set.
    /// </summary>
    public void clearSubModelLibrary()
    {
        loadedSubModelsDic.Clear();
    }

    /// <summary>
    /// Lower-cases the name the same way the lookups do; a missing key does nothing.
    /// </summary>
    public void removeSubModel(string modelFileName, bool dispose = false)
    {
        var key = modelFileName.ToLower();
        if (!loadedSubModelsDic.TryGetValue(key, out var ldrawModel))
            return;
        if (dispose)
            ldrawModel.Dispose();
        loadedSubModelsDic.Remove(key);
    }

    /// <summary>
    /// Marks the model as a sub-model even when it ends up not stored. Without replace, an existing
    /// entry wins and the new model is dropped; with replace, it overwrites. The lock covers the
    /// whole if/else below.
    /// </summary>
    public void addSubModel(LDrawModel subModel, bool replace = false)
    {
        subModel.IsSubModel = true;
        lock (syncRoot)
        if (!replace && !loadedSubModelsDic.ContainsKey(subModel.FileName.ToLower()))
            loadedSubModelsDic.Add(subModel.FileName.ToLower(), subModel);
        else if (replace)
            loadedSubModelsDic[subModel.FileName.ToLower()] = subModel;
    }

    /// <summary>
    /// True only when both the full-detail and the LOD1 variant are loaded and optimized. The LOD1
    /// check, and so its load request, is reached only once the full-detail check passes.
    /// </summary>
    public bool IsModelOptimized(string modelFileName)
    {
        if (!IsModelOptimized(modelFileName, false))
            return false;
        if (!IsModelOptimized(modelFileName, true))
            return false;
        return true;
    }

    /// <summary>
    /// A model drawn directly is pushed to the optimizer when not yet optimized, and false is
    /// returned; a polling caller sees true once the optimizer is done. A model rendered as a
    /// sub-model counts as optimized when it is fully loaded and every part it references reports
    /// optimized. Where a part names an original file, that file must pass at both detail levels
    /// too.
    /// </summary>
    public bool IsModelOptimized(LDrawModel model, bool useLOD1 = false)
    {
        using (s_IsModelOptimizedMarker.Auto())
        {
            if (!model.IsRenderedAsSubModel)
            {
                if (model.IsOptimized)
                    return true;
                modelOptimizer.OptimizeModel(model);
                return false;
            }
            if (!model.IsFullyLoaded)
                return false;
            var flag = true;
            // No early exit: one pass runs the check for every sub-part, so each of them gets its
            // load or optimization started in the same call.
            foreach (var subLdrawPart in model.SubLDrawPartsList)
            {
                if (!IsModelOptimized(subLdrawPart.PartName, useLOD1) || (!string.IsNullOrEmpty(subLdrawPart.Model.OriginalFilename) && !IsModelOptimized(subLdrawPart.Model.OriginalFilename)))
                    flag = false;
            }
            return flag;
        }
    }

    /// <summary>
    /// Starts a load through isModelLoaded when needed and returns false until the model exists.
    /// </summary>
    public bool IsModelOptimized(string modelFileName, bool useLOD1)
    {
        if (!isModelLoaded(modelFileName, useLOD1))
            return false;
        var model = getModelForFileName(modelFileName, useLOD1);
        return IsModelOptimized(model, useLOD1);
    }

    /// <summary>
    /// Reads and parses the file synchronously on the calling thread and returns a new model
    /// without touching any cache. Paths are searched in the same order as isModelLoaded: library,
    /// current directory, then the sub-model palette directory. The LOD1 path replaces the found
    /// path when it is asked for and known.
    /// </summary>
    public LDrawModel getModelForFileNameReload(string modelFileName, bool useLOD1 = false)
    {
        var partPath = LDrawPathLibrary.Instance.getPartPath(modelFileName);
        var lodPartPath = LDrawPathLibrary.Instance.getPartPath(modelFileName, true);
        var flag = false;
        if (string.IsNullOrEmpty(partPath))
            partPath = LDrawPathLibrary.Instance.getPartPathInCurrentDirectory(modelFileName);
        if (string.IsNullOrEmpty(partPath))
        {
            partPath = LDrawPathLibrary.Instance.getPartPathInSubmodelPaletteDataDirectory(modelFileName);
            flag = true;
        }
        if (useLOD1 && lodPartPath != null)
            partPath = lodPartPath;

        var ldrawModel = new LDrawModel();
        ldrawModel.useLOD1 = useLOD1;
        if (partPath != null)
        {
            // File.ReadAllLines throws if the resolved file cannot be read. A missing path or a
            // failed parse instead falls through to the placeholder below.
            var lines = File.ReadAllLines(partPath);
            if (lines != null && ldrawModel.initWithLines(lines))
            {
                ldrawModel.FileName = modelFileName;
                ldrawModel.ModelType = LDrawPathLibrary.Instance.getPathType(modelFileName);
                // Files found in the palette directory are treated as sub-models of part type.
                if (flag)
                {
                    ldrawModel.IsSubModel = true;
                    ldrawModel.ModelType = LDrawPathLibrary.PathType.Parts;
                }
                return ldrawModel;
            }
        }
        // Placeholder for a name that cannot be resolved or parsed: marked as parsed, holds a
        // single empty step and is named after the request.
        ldrawModel.isNullModel = true;
        ldrawModel.IsParsed = true;
        ldrawModel.IsSubModel = false;
        ldrawModel.Description = ldrawModel.ModelName = modelFileName;
        ldrawModel.ldrawModelName = ldrawModel.FileName = modelFileName;
        ldrawModel.ModelNameWOExt = ExcludeExtension(modelFileName);
        ldrawModel.addStep(new LDrawStep());
        return ldrawModel;
    }

    /// <summary>
    /// Meant to be polled until true. A name already in the sub-model or chosen part dictionary is
    /// checked for full loading. Otherwise the path is resolved, a background read is queued and
    /// false is returned, and every call while the key is pending also returns false. Example: the
    /// first call with "3001.DAT" queues key "3001.dat" and returns false. Once ProcessFileCallback
    /// has stored it, calls return its IsFullyLoaded.
    /// </summary>
    public bool isModelLoaded(string modelFileName, bool useLOD1 = false)
    {
        using (s_IsModelLoadedMarker.Auto())
        {
            if (modelFileName == null)
                return false;

            string key;
            using (s_IsModelLoadedToLowerMarker.Auto())
            {
                key = modelFileName.ToLower();
            }
            
            var flag = false;
            using (s_IsModelLoadedDictLookupMarker.Auto())
            lock (syncRoot)
            {
                if (loadedSubModelsDic.ContainsKey(key))
                    flag = true;
                else if (useLOD1 && loadedLDrawModelsDic_LOD1.ContainsKey(key))
                    flag = true;
                else if (!useLOD1 && loadedLDrawModelsDic.ContainsKey(key))
                    flag = true;
            }
            if (!flag)
            {
                using (s_DeterminePathMarker.Auto())
                {
                    // The pending set and the model dictionaries share one lock with the loader
                    // thread.
                    lock (syncRoot)
                    {
                        using (s_IsModelLoadedDictLookupMarker.Auto())
                        {
                            if (waitToLoadedLDrawModelsDic.ContainsKey(key))
                                return false;
                        }
                    }
                    // Search order: library path (with its LOD1 path), then current directory,
                    // then the sub-model palette directory. The last two have no LOD1 file.
                    var partPath = LDrawPathLibrary.Instance.getPartPath(key);
                    var partPathLOD1 = LDrawPathLibrary.Instance.getPartPath(key, true);
                    var isNullModel = false;
                    var isModelInCurrentFolderPath = false;
                    if (string.IsNullOrEmpty(partPath))
                    {
                        isModelInCurrentFolderPath = true;
                        partPath = LDrawPathLibrary.Instance.getPartPathInCurrentDirectory(key);
                        partPathLOD1 = null;
                    }
                    var isModelInSubmodelPaletteDataPath = false;
                    if (string.IsNullOrEmpty(partPath))
                    {
                        isModelInCurrentFolderPath = false;
                        isModelInSubmodelPaletteDataPath = true;
                        partPath = LDrawPathLibrary.Instance.getPartPathInSubmodelPaletteDataDirectory(key);
                        partPathLOD1 = null;
                    }
                    // Name resolved nowhere: a registered custom model counts as found and skips
                    // the read.
                    if (string.IsNullOrEmpty(partPath))
                    {
                        isModelInSubmodelPaletteDataPath = false;
                        bool isCustomModel;
                        using (s_IsModelLoadedDictLookupMarker.Auto())
                        {
                            isCustomModel = LoadedCustomLDrawModels.ContainsKey(key);
                        }
                        if (isCustomModel)
                        {
                            flag = true;
                            partPath = null;
                            partPathLOD1 = null;
                        }
                        else
                        {
                            isModelInCurrentFolderPath = false;
                            isNullModel = true;
                            // Unknown names load null.dat in their place. The request is flagged
                            // so the callback marks the model as a null model and skips part info.
                            partPath = LDrawPathLibrary.Instance.getPartPath("null.dat");
                            partPathLOD1 = LDrawPathLibrary.Instance.getPartPath("null.dat", true);
                            using (SharedProfilerMarkers.DebugLogMarker.Auto())
                            {
                                Debug.Log(key + "=>" + partPath);
                            }
                        }
                    }
                    // With useLOD1 the LOD1 file is read when one exists. The request still
                    // carries PathLOD1 so the callback knows a separate LOD1 file exists.
                    if (useLOD1 && partPathLOD1 != null)
                        partPath = partPathLOD1;
                    if (partPath != null)
                    {
                        // Checked again because the lock was released while paths were resolved,
                        // and another thread may have queued this key in the meantime.
                        lock (syncRoot)
                        {
                            using (s_IsModelLoadedDictLookupMarker.Auto())
                            {
                                if (waitToLoadedLDrawModelsDic.ContainsKey(key))
                                    return false;
                                waitToLoadedLDrawModelsDic.Add(key, true);
                            }
                        }
                        loaderThread.readAllLines(partPath, new ModelLoadRequestData
                        {
                            Key = key,
                            Path = partPath,
                            PathLOD1 = partPathLOD1,
                            ModelFileName = modelFileName,
                            IsModelInCurrentFolderPath = isModelInCurrentFolderPath,
                            UseLOD1 = useLOD1,
                            IsNullModel = isNullModel,
                            IsModelInSubmodelPaletteDataPath = isModelInSubmodelPaletteDataPath
                        });
                        return false;
                    }
                }
            }
            // Reached only when no path was found, not even for null.dat. An empty model marked
            // optimized is stored at both detail levels, so the name counts as loaded from then
            // on.
            if (!flag)
            {
                using (s_CreateEmptyModelMarker.Auto())
                {
                    var ldrawModel = new LDrawModel();
                    ldrawModel.isNullModel = true;
                    ldrawModel.useLOD1 = useLOD1;
                    ldrawModel.IsParsed = true;
                    ldrawModel.IsSubModel = false;
                    ldrawModel.Description = ldrawModel.ModelName = key;
                    ldrawModel.ldrawModelName = ldrawModel.FileName = key;
                    ldrawModel.ModelNameWOExt = ExcludeExtension(key);
                    ldrawModel.isOptimized = true;
                    ldrawModel.addStep(new LDrawStep());
                    using (s_IsModelLoadedDictLookupMarker.Auto())
                    lock (syncRoot)
                    {
                        if (!loadedLDrawModelsDic.ContainsKey(key))
                            loadedLDrawModelsDic.Add(key, ldrawModel);

                        if (!loadedLDrawModelsDic_LOD1.ContainsKey(key))
                            loadedLDrawModelsDic_LOD1.Add(key, ldrawModel);
                    }
                    return true;
                }
            }
            // A model copied from another file counts as loaded only when that file's full-detail
            // model is loaded too.
            using (s_LoadLOD1Marker.Auto())
            {
                var modelForFileName = getModelForFileName(modelFileName, useLOD1);
                if (modelForFileName == null)
                    return false;
                if (!string.IsNullOrEmpty(modelForFileName.OriginalFilename))
                    return isModelLoaded(modelForFileName.OriginalFilename) && modelForFileName.IsFullyLoaded;
                return modelForFileName.IsFullyLoaded;
            }
        }
    }

    /// <summary>
    /// Handles each queued read, taking the request built in isModelLoaded and the file text. It
    /// builds the model, stores it and removes the key from the pending set in every branch, so the
    /// next poll either finds the model or resolves the name again.
    /// </summary>
    private void ProcessFileCallback(in ModelLoadRequestData request, string data)
    {
        string modelName = request.Key;
        string partPath = request.Path;
        string partPath2 = request.PathLOD1;
        string inputFileName = request.ModelFileName;
        bool flag = request.UseLOD1;
        bool isModelInCurrentFolderPath = request.IsModelInCurrentFolderPath;
        bool isNullModel = request.IsNullModel;
        bool isModelInSubmodelPaletteDataPath = request.IsModelInSubmodelPaletteDataPath;

        var ldrawModel = new LDrawModel()
        {
            useLOD1 = flag,
        };

        // No data: a null placeholder is stored at both detail levels, keeping any model already
        // there.
        if (data == null)
        {
            ldrawModel.isNullModel = true;
            ldrawModel.IsParsed = true;
            ldrawModel.IsSubModel = false;
            ldrawModel.ModelName = modelName;
            var description = ldrawModel.Description = modelName;
            var fileName = ldrawModel.FileName = description;
            ldrawModel.ldrawModelName = fileName;
            ldrawModel.ModelNameWOExt = ExcludeExtension(modelName);
            ldrawModel.addStep(new LDrawStep());
            using (s_LoadModelCallbackDictLookupMarker.Auto())
            lock (syncRoot)
            {
                loadedLDrawModelsDic.TryAdd(modelName, ldrawModel);
                loadedLDrawModelsDic_LOD1.TryAdd(modelName, ldrawModel);
                lock (syncRoot)
                    waitToLoadedLDrawModelsDic.Remove(modelName);
            }
        }
        else
        {
            string[] lines;
            using (s_SplitIntoLinesMarker.Auto())
            {
                // Splits on '\n' only, so each line from a CRLF file keeps its trailing '\r' when
                // passed to initWithLines.
                lines = data.Split('\n');
            }
            if (ldrawModel.initWithLines(lines, new Range(0, lines.Length)))
            {
                // An .ldr file from the current folder is added to the open file as a sub-model,
                // replacing any sub-model of the same name.
                if (isModelInCurrentFolderPath && partPath.EndsWith(".ldr"))
                {
                    ldrawModel.IsSubModel = true;
                    _loadedFileService.LoadedFile.AddSubModel(ldrawModel, true);
                }

                // FileName keeps the caller's spelling; only the dictionary key is lower-cased.
                ldrawModel.FileName = inputFileName;
                ldrawModel.ModelType = LDrawPathLibrary.Instance.getPathType(inputFileName);
                ldrawModel.isNullModel = isNullModel;

                // The full path is compared by prefix with the custom parts folder.
                if (Path.GetFullPath(partPath).StartsWith(
                        StudioPathInfoManager.Instance.CustomPartsDir))
                    ldrawModel.IsCustomModel = true;
                if (isModelInSubmodelPaletteDataPath)
                {
                    ldrawModel.IsSubModel = true;
                    ldrawModel.ModelType = LDrawPathLibrary.PathType.Parts;
                }
                // Part info is looked up by the original file when the model names one, else by
                // its own name. Null models get none.
                if (!isNullModel)
                {
                    if (!string.IsNullOrEmpty(ldrawModel.OriginalFilename))
                    {
                        var firstMappingInfoFromLdraw =
                            PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawModel.OriginalFilename);
                        ldrawModel.PartInfo = firstMappingInfoFromLdraw;
                    }
                    else
                    {
                        var firstMappingInfoFromLdraw =
                            PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawModel.FileName);
                        ldrawModel.PartInfo = firstMappingInfoFromLdraw;
                    }
                }

                // Models from the current folder are never put in the part dictionaries. Without a
                // separate LOD1 file, the one model serves both detail levels, and both branches
                // below store it the same way. With a LOD1 file, only the requested level is
                // filled, so the other level is read separately later. TryAdd keeps any entry
                // already there, and the lock covers the whole if/else.
                lock (syncRoot)
                if (partPath2 == null)
                {
                    if (!isModelInCurrentFolderPath)
                    {
                        if (flag)
                        {
                            loadedLDrawModelsDic_LOD1.TryAdd(modelName, ldrawModel);
                            loadedLDrawModelsDic.TryAdd(modelName, ldrawModel);
                        }
                        else
                        {
                            loadedLDrawModelsDic_LOD1.TryAdd(modelName, ldrawModel);
                            loadedLDrawModelsDic.TryAdd(modelName, ldrawModel);
                        }
                    }
                }
                else if (!isModelInCurrentFolderPath)
                {
                    if (!flag)
                        loadedLDrawModelsDic.TryAdd(modelName, ldrawModel);
                    else
                        loadedLDrawModelsDic_LOD1.TryAdd(modelName, ldrawModel);
                }
                lock (syncRoot)
                    waitToLoadedLDrawModelsDic.Remove(modelName);
            }
            else
            {
                // Parse failed: the same null placeholder as with no data.
                ldrawModel.isNullModel = true;
                ldrawModel.IsParsed = true;
                ldrawModel.IsSubModel = false;
                ldrawModel.ModelName = modelName;
                var description = ldrawModel.Description = modelName;
                var fileName = ldrawModel.FileName = description;
                ldrawModel.ldrawModelName = fileName;
                ldrawModel.ModelNameWOExt = ExcludeExtension(modelName);
                ldrawModel.addStep(new LDrawStep());
                lock (syncRoot)
                {
                    if (!loadedLDrawModelsDic.ContainsKey(modelName))
                        loadedLDrawModelsDic.Add(modelName, ldrawModel);
                    if (!loadedLDrawModelsDic_LOD1.ContainsKey(modelName))
                        loadedLDrawModelsDic_LOD1.Add(modelName, ldrawModel);
                }
                lock (syncRoot)
                    waitToLoadedLDrawModelsDic.Remove(modelName);
            }
        }
    }

    /// <summary>
    /// Cuts at the last dot: "3001.dat" gives "3001", "a.b.ldr" gives "a.b", and a name without a
    /// dot comes back unchanged.
    /// </summary>
    private static string ExcludeExtension(string fileName)
    {
        using (s_ExcludeExtensionMarker.Auto())
        {
            return !fileName.Contains(".") ? fileName : fileName.Substring(0, fileName.LastIndexOf("."));
        }
    }

    /// <summary>
    /// Only stops the worker threads; loaded models are not disposed here.
    /// </summary>
    public void Dispose()
    {
        terminate();
    }

    /// <summary>
    /// Everything isModelLoaded worked out for one request, carried through the loader to
    /// ProcessFileCallback so the callback does not resolve paths again.
    /// </summary>
    private struct ModelLoadRequestData
    {
        public string Key;
        public string Path;
        public string PathLOD1;
        public string ModelFileName;
        public bool IsModelInCurrentFolderPath;
        public bool UseLOD1;
        public bool IsNullModel;
        public bool IsModelInSubmodelPaletteDataPath;
    }
}
