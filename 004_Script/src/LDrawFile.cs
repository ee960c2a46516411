/*
 * Holds a multi-model LDraw document whose first list entry is the main model and whose later
 * entries are submodels, indexed by lower-cased file name. Loading makes two passes over the
 * lines: headers first, so every model is in the list before any body is parsed, then bodies. The
 * Add, Replace and Remove submodel methods keep the model list, the name map, the shared
 * ModelLibrary and the UID generator in step, and set IsModified, which raises OnModified. Output
 * comes either from writeToBuilder for the file itself, or from writeWithEmbeddingPartsLibrary,
 * which walks referenced parts breadth-first and writes every model it reaches. Thumbnails are
 * either read from an .io archive or rendered from the active model.
 */
using System;
using UnityEngine;
using System.IO;
using Ionic.Zip;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;
using Studio.Connectivity;
using Studio.Supports; 
using System.Collections.Concurrent;
using Studio;
using Script;
using Script.LDrawFiles;
using Script.Services;

/**
 * This class represents an ldraw file.
 * It can have multiple model stored and a LDrawModel is a main model of the file.
 * The other models are called sub models and can be imported in model.
 */
public class LDrawFile
{
    // To avoid too many Action string making, we use delegate.
    // The closure caused by lambda results in memory allocation.
    public delegate void VoidDelegate();

    List<ReferenceImage> _referenceImages;
    /// <summary>
    /// One generator is shared by every model added through AddSubModel(LDrawModel), and detached
    /// again in RemoveSubModel.
    /// </summary>
    IUIDGenerator _uidGenerator;

    /// <summary>
    /// Invoked on every IsModified assignment, including assignments of false.
    /// </summary>
    public Action OnModified { get; set; }

    public StudioFileInfo StudioFileInfo { get; set; }

    public byte[] ThumbnailBytes { get; set; }

    public Action OnActiveModelChanged { get; set; }
    public Action OnPrepareActiveModelChanged { get; set; }

    /// <summary>
    /// The file info takes its version values from LocalRepository when an instance exists, and
    /// otherwise gets a null version and parts database version 0.
    /// </summary>
    public LDrawFile()
    {
        models = new List<LDrawModel>();

        CustomModelDic = new Dictionary<string, LDrawModel>();
        _referenceImages = new List<ReferenceImage>();
        CustomConnectivityDic = new Dictionary<string, ConnectivityFile>();
        CustomColliderDic = new Dictionary<string, Studio.Connectivity.ColliderFile>();

        modelFileNameMap = new Dictionary<string, LDrawModel>();
        nameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();
        
        StudioFileInfo = new StudioFileInfo()
        {
            Version = LocalRepository.Instance?.getVersionInfo(),
            PartsDBVersion = LocalRepository.Instance?.PartsDBVersion ?? 0,
        };
        _uidGenerator = new UIDGenerator();
    }

    /// <summary>
    /// A missing path leaves an empty file with no models and no filePath.
    /// </summary>
    public LDrawFile(string filePath) : this()
    {
        if (!File.Exists(filePath))
            return;
        this.filePath = filePath;
        this.initWithLines(File.ReadAllLines(filePath));
    }

    /**
     * Copy constructor. Only copy main model and its sub model, so that it can be pasted into other ldraw file.
     */
    public LDrawFile(LDrawFile original):this()
    {
        // The original's main model object itself becomes this file's first model, and AddSubModel
        // assigns it this file's UID generator. Direct parts saved as submodels are then added
        // through AddSubModel(LDrawPart), which recurses into nested ones.
        AddSubModel(original.models[0], true);
        foreach (LDrawPart part in models[0].SubLDrawPartsList)
        {
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                AddSubModel(part);
            }
        }
    }

    Ins_InsData m_InsData;
    /// <summary>
    /// Assigning InsData always marks the file modified.
    /// </summary>
    public Ins_InsData InsData { 
        get { return m_InsData; } 
        set { m_InsData = value; IsModified = true; } 
    }


	LDrawModel activeModel;

	public LDrawModel ActiveModel
	{
		get => activeModel;
		// OnPrepareActiveModelChanged fires before the field changes and OnActiveModelChanged
		// after it; assigning the current model fires neither.
		set
		{
			if (activeModel != value)
			{
                OnPrepareActiveModelChanged?.Invoke();
				activeModel = value;
				OnActiveModelChanged?.Invoke();
			}
				
		}
	}

    string filePath;

    bool isModified;

    public bool IsModified
    {
        get { return isModified; }
        set
        {
            isModified = value;
            OnModified?.Invoke();
        }
    }

    /// <summary>
    /// Derives the main model's name from the text between the last directory separator and the
    /// last dot; "/a/b/Car.io" gives start 5 and end 8, so the name is "Car" and the file name is
    /// "Car.io". Any exception from indexing or Substring, such as with no models loaded, is logged
    /// rather than thrown.
    /// </summary>
    public string FilePath
    {
        get { return this.filePath; }
        set
        {
            this.filePath = value;

            int start = 0;
            int end = this.filePath.Length;	// non-inclusive

            start = this.filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            end = this.filePath.LastIndexOf('.');

            if (end == -1)
                end = this.filePath.Length;

            end -= start;

            try
            {
                this.SubModels[0].ModelName = this.filePath.Substring(start, end);
                this.SubModels[0].FileName = Path.GetFileName(this.filePath);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Returns the live list, so callers adding or removing entries bypass the name map.
    /// </summary>
    public List<LDrawModel> SubModels
    {
        get
        {
            return this.models;
        }
    }
    
    List<LDrawModel> models;

    /// <summary>
    /// Generate Thumbnail bytes from path.
    /// </summary>
    public static byte[] ThumbnailBytesByPath(string path)
    {
        // Only paths ending in ".io", compared case-insensitively, are opened; any other path
        // returns null.
        if (path.ToLower().EndsWith(".io") == false)
        {
            return null;
        }

        byte[] result = null;
        ZipFile zipFile = null;

        using (MemoryStream stream = new MemoryStream())
        {
            zipFile = new ZipFile(path);
            try
            {
                zipFile.Password = "<ZIP_PASSWORD>";
                foreach (ZipEntry entry in zipFile.Entries)
                {
                    // The match is exact and case-sensitive; when no entry matches, the empty
                    // stream gives an empty array rather than null.
                    if (entry.FileName.Equals("thumbnail.png"))
                    {
                        entry.Extract(stream);
                        break;
                    }
                }
            }
            finally
            {
                zipFile.Dispose();
                // Runs in finally, so the archive is disposed even when extraction throws.
                result = stream.ToArray();
            }
        }

        return result;
    }

    public Dictionary<string, LDrawModel> CustomModelDic { get; }

    /// <summary>
    /// If add a custom model to this file, set it in this dictionary.
    /// When updating file name, this dictionary should also be updated.
    /// </summary>
    public void AddCustomModel(LDrawModel model)
    {
        // Keys are the lower-cased file name; "Brick.DAT" registers "brick.dat", plus "brick.conn"
        // and "brick.col" for the connectivity and collider files that wrap the model's own lists.
        // A name already present is ignored.
        if (CustomModelDic.ContainsKey(model.FileName.ToLower()))
        {
            return;
        }

        CustomModelDic.Add(model.FileName.ToLower(), model);

        CustomConnectivityDic.Add(model.FileName.ToLower().Replace(".dat",".conn")
            , new ConnectivityFile() { ConnectivityList = model.ConnectivityList});

        CustomColliderDic.Add(model.FileName.ToLower().Replace(".dat", ".col")
            , new Studio.Connectivity.ColliderFile() { ColliderList = model.ColliderList });

        nameToPathTypeMap.Add(model.FileName.ToLower(), model.ModelType);
    }

    public List<ReferenceImage> ReferenceImages
    {
        get { return _referenceImages; }
    }

    public Dictionary<string, ConnectivityFile> CustomConnectivityDic { get; }

    public Dictionary<string, Studio.Connectivity.ColliderFile> CustomColliderDic { get; }
    
    /// <summary>
    /// If add a custom model, it should also be  added to this dictionary.
    /// When updating file name, this dictionary should also be updated.
    /// </summary>
    public Dictionary<string, LDrawPathLibrary.PathType> CustomNameToPathTypeMap { get{ return nameToPathTypeMap; } }


    /// <summary>
    /// The first pass creates one model per line range and registers it. The do-while runs at least
    /// once, so even an empty line array yields one model.
    /// </summary>
    public bool initWithLines(string[] lines)
    {
        Range range = new Range(0, lines.Length);
        Range rangeOfModel;
        LDrawModel model;
        int start = 0;
        do
        {
            rangeOfModel = LDrawModel.getRangeOfModel(lines, new Range(start, lines.Length - start));
            model = new LDrawModel();
            model.initHeaderWithLines(lines, rangeOfModel);
            model.IsSubModel = true;
            this.AddSubModel(model, true);
            start = rangeOfModel.EndIndex + 1;
        } while (start < range.EndIndex);

        start = 0;

        // Recomputes the same ranges from the start and pairs them with the models in list order,
        // so the boundaries must match the first pass.
        for (int i = 0; i < models.Count; i++)
        {
            rangeOfModel = LDrawModel.getRangeOfModel(lines, new Range(start, lines.Length - start));
            model = models[i];
            model.initWithLines(lines, rangeOfModel);
            start = rangeOfModel.EndIndex + 1;
        }

        if (models.Count > 0)
        {
            // Assigns the field directly, so loading raises no active-model events.
            this.activeModel = this.models[0];
        }

        return false;
    }

    /// <summary>
    /// Hides the viewport's bounding box while rendering and restores it afterwards. Captures the
    /// current orbit camera, then renders the active model into a screen-sized texture whose bytes
    /// become ThumbnailBytes.
    /// </summary>
    public void GenerateThumbnail()
    {

        Camera gizmosCamera = null;
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            gizmosCamera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;
        }

        RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);
        
        // Side effect: the active model stays flagged as a submodel after the render.
        ActiveModel.IsSubModel = true;


        CameraControlInfo cameraInfo = null;
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            cameraInfo = new CameraControlInfo();
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraInfo);
        }
        byte[] bytes = RenderTextureWorld.Current.RenderToByte(ActiveModel, renderTexture, false, cameraInfo, gizmosCamera);
        ThumbnailBytes = bytes;

        renderTexture.Release();
        
        if (ViewportsManager.Instance.CurrentViewport != null)
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
    }

    /// <summary>
    /// This method is used for main thread only.
    /// </summary>
    public static LDrawModel GetModelForWeb(LDrawModel model)
    {
        if (model == null)
        {
            return null;
        }

        if (Preferences.Instance.Appearance.RenderingQuality.Value >= 3)
        {
            return model;
        }

        if (model.IsSavedAsSubModel)
        {
            return model;
        }

        string name = model.ldrawModelName.ToLower();

        if (name.EndsWith(".dat") == false)
        {
            return model;
        }
        if (name.StartsWith("8/") == false)
        {
            return model;
        }

        name = LDrawPathLibrary.extractFileNameFromPath(name);

        return ModelLibrary.Instance.getModelForFileNameReload(name, false);
    }

    /// <summary>
    /// Prefers the part's own model after web substitution, then a library lookup by part name, and
    /// finally the part's model even if null.
    /// </summary>
    private LDrawModel getModelForPart(LDrawPart part)
	{
        LDrawModel model = part.Model;
        if (model != null)
        {
            model = GetModelForWeb(model);
            if (model != null)
            {
                return model;
            }
        }

        model = ModelLibrary.Instance.getModelForFileNameReload(part.PartName, false);
        if(model == null)
        {
            return part.Model;
        }
        return model;


	}

    /// <summary>
    /// Breadth-first walk from the main model, using a list as the queue. partSet stops a part name
    /// from being queued twice, and modelSet records visited models that have no atlas. When
    /// rendering quality is below 2, LibraryMode is forced to 2 for the walk and restored before
    /// writing.
    /// </summary>
    public string writeWithEmbeddingPartsLibrary(bool withBLId)
    {
        HashSet<string> partSet = new HashSet<string>();
        HashSet<LDrawModel> modelSet = new HashSet<LDrawModel>();
        List<LDrawModel> queue = new List<LDrawModel>();
        Dictionary<string, string> nameConversionDic = new Dictionary<string, string>();
        queue.Add(SubModels[0]);
        HashSet<LDrawModel> atlasList = new HashSet<LDrawModel>();
        if(Preferences.Instance.Appearance.RenderingQuality.Value < 2)
        {
            // To be good quality model for svg, for now.
            LDrawPathLibrary.Instance.LibraryMode = 2;
        }

        while (queue.Count>0)
        {
            var originalModel = queue[0];
            queue.RemoveAt(0);

            // A model with an original file name also queues the user model from the library. It
            // records a conversion from that model's file name to the BL item number plus ".dat",
            // which the writers receive.
            if(string.IsNullOrEmpty(originalModel.OriginalFilename) == false)
            {
                var userModel = ModelLibrary.Instance.getModelForFileName(originalModel.OriginalFilename, false);
                if(userModel != null && modelSet.Contains(userModel) == false && queue.Contains(userModel) == false)
                {
                    queue.Add(userModel);
                    nameConversionDic.Add(userModel.FileName, PartIdInfoManager.Instance.GetBLItemNoFromLDraw(userModel.FileName) + ".dat");
                }
            }

            if (modelSet.Contains(originalModel) == false)
            {
                // Atlas models are collected rather than walked, and their parts are handled later
                // by ReplaceModelWithAtlasForWeb together with modelSet.
                if (originalModel.Atlas != null)
                {
                    atlasList.Add(originalModel);
                }
                else
                {
                    // not atlas
                    foreach (var step in originalModel.Steps)
                    {
                        foreach (var prim in step.SubPrimitives)
                        {
                            if (prim is LDrawPart)
                            {
                                var part = prim as LDrawPart;
                                // Lower-casing and path stripping of ".dat" names make the same
                                // part reached through different paths count once; other names are
                                // compared in full.
                                var name = part.PartName.ToLower();
                                if (name.EndsWith(".dat"))
                                    name = LDrawPathLibrary.extractFileNameFromPath(name);
                                if (partSet.Contains(name) == false)
                                {
                                    partSet.Add(name);

                                    var partModel = getModelForPart(part);
                                    if (partModel != null)
                                        queue.Add(partModel);
                                }
                            }
                        }
                    }

                    modelSet.Add(originalModel);
                }
            }
        }


        if (atlasList.Count > 0)
        {
            LDrawTextureAtlas.ReplaceModelWithAtlasForWeb(atlasList, modelSet);
        }

        if (Preferences.Instance.Appearance.RenderingQuality.Value < 2)
        {
            // Restore library mode
            LDrawPathLibrary.Instance.LibraryMode = Preferences.Instance.Appearance.RenderingQuality.Value;
        }

        StringBuilder builder = new StringBuilder();
        foreach (var model in modelSet)
        {
            // Models that PartIdInfoManager marks as removable are reached by the walk but left
            // out of the output.
            if (PartIdInfoManager.Instance.CanRemovedInEmbeddingFile(model) == false)
            {
                model.writeToBuilder(withBLId, builder, true, nameConversionDic);
            }                    
        }
        var result = builder.ToString();
        // Only one trailing CRLF is trimmed.
        if (result.EndsWith("\r\n"))
            return result.Substring(0, result.Length - 2);
        return result;
    }

    public string Write(bool withBLId, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        var w = new StringBuilder();
        this.writeToBuilder(withBLId, w, oldVersion, nameConversionDic);
        return w.ToString();
    }

    public void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        // With more than one model, each model writes itself through writeToBuilder instead of
        // writeModelToBuilder.
        if (this.SubModels.Count == 1)
        {
            // compatibility.
            this.SubModels[0].writeModelToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
        }
        else
        {
            foreach (LDrawModel model in this.SubModels)
            {
                model.writeToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
            }
        }
    }
    

    /// <summary>
    /// Add a sub model file to this ldraw file.
    /// </summary>
    /// <param name="part">Submodel part to add.</param>
    public void AddSubModel(LDrawPart part)
    {
        if (models.Contains(part.Model) == false)
        {
            if (isNewSubModel(part.Model) == false)
            {
                // Set new name and rename part base on model name.
                part.PartName = part.Model.Description = part.Model.FileName = part.Model.ModelName = NewSubModelName(part.Model.ModelName);
            }

            // Add the sub model to current sub model list.
            AddSubModel(part.Model, true);

            if(part.Model.SubLDrawPartsList != null)
            {
                foreach (LDrawPart subPart in part.Model.SubLDrawPartsList)
                {
                    if (subPart.Model != null && subPart.Model.IsSavedAsSubModel)
                    {
                        AddSubModel(subPart);
                    }
                }
            }
            
        }
        else
        {
            // If model name has been changed, then rename part.
            if (part.PartName.ToLower() != part.Model.FileName.ToLower())
            {
                part.PartName = part.Model.FileName;
            }
        }
    }


    /// <summary>
    /// Adds a model and replaces an existing submodel with the same file name (for instance after editing).
    /// Does nothing if the model is already part of this file.
    /// </summary>
    public void ReplaceSubModel(LDrawModel model, bool registerToModelLibrary = true)
    {
        // The main model is never entered into the map or the library. A same-named model already
        // mapped is dropped from the list and the map points at the new one; no UID generator is
        // assigned here.
        if (models.Contains(model) || model == null)
        {
            return;
        }

        models.Add(model);

        if (models.Count > 1)
        {
            if (modelFileNameMap.ContainsKey(model.FileName.ToLower()))
            {
                var existingModel = modelFileNameMap[model.FileName.ToLower()];
                models.Remove(existingModel);
            }
                
            modelFileNameMap[model.FileName.ToLower()] = model;

            if (registerToModelLibrary)
            {
                ModelLibrary.Instance.addSubModel(model, true);
            }
        }
        IsModified = true;
    }

    /// <summary>
    /// Adds a new submodel. Does nothing if the model is already part of this file.
    /// </summary>
    public void AddSubModel(LDrawModel model, bool registerToModelLibrary = true)
    {
        // The main model is not mapped. A second model with an already mapped name is still
        // appended to the list, but the map keeps the first one; every added model gets this
        // file's UID generator.
        if (models.Contains(model) || model == null)
        {
            return;
        }

        models.Add(model);

        if (models.Count > 1 && modelFileNameMap.ContainsKey(model.FileName.ToLower()) == false)
        {
            modelFileNameMap.Add(model.FileName.ToLower(), model);

            if (registerToModelLibrary)
            {
                ModelLibrary.Instance.addSubModel(model, false);
            }
        }
        model.UIDGeneratorInstance = _uidGenerator;
        _uidGenerator?.AssignUID(model);

        IsModified = true;
    }

    /// <summary>
    /// Removes by reference from the list and by lower-cased file name from the map, then detaches
    /// the UID generator.
    /// </summary>
    public void RemoveSubModel(LDrawModel model, bool removeFromModelLibrary = true)
    {
        models.Remove(model);

        modelFileNameMap.Remove(model.FileName.ToLower());

        if (removeFromModelLibrary)
        {
            ModelLibrary.Instance.removeSubModel(model.FileName, false);
        }
        model.UIDGeneratorInstance = null;
    }

    public bool isNewSubModel(LDrawModel model)
    {
        return !modelFileNameMap.ContainsKey(model.FileName.ToLower());
    }

    public bool IsNewSubModelFileName(string modelFileName)
    {
        return !modelFileNameMap.ContainsKey(modelFileName.ToLower());
    }

    /// <summary>
    /// Returns the first free name in sequence; with groups 1 and 2 taken, the result is "SubModel
    /// Group 3".
    /// </summary>
    public string NewSubModelName()
    {
        int num = 1;
        string testName = "SubModel Group " + num;

        while (modelFileNameMap.ContainsKey(testName.ToLower()))
        {
            num++;
            testName = "SubModel Group " + num;
        }

        return testName;
    }

    /// <summary>
    /// The bracket pattern is a character class, so it matches names ending in c, o, p or y,
    /// optionally followed by spaces and digits. "Car Copy 3" keeps base "Car Copy" and tries "Car
    /// Copy", then "Car Copy 4". "Car Copy" tries itself, then "Car Copy 2". "Body" tries "Body",
    /// then "Body 2". "Wheel" becomes "Wheel Copy", then "Wheel Copy 2".
    /// </summary>
    public string NewSubModelName(string originalName)
    {
        int num = 1;
        string baseName = originalName;

        var lowerName = originalName.ToLower();
        var pattern = @"[copy]\s*\d*$";
        if (Regex.IsMatch(lowerName, pattern))
        {
            // ends with number. get that number
            if (lowerName.EndsWith("copy"))
            {
                // copy string
            }
            else
            {
                string[] words = lowerName.Split(' ');
                if (int.TryParse(words.Last(), out num))
                {
                    baseName = originalName.Substring(0, originalName.Length - words.Last().Length - 1);
                }
                else
                {
                    num = 1;
                }
            }
        }
        else
        {
            baseName = originalName + " Copy";
        }

        // The base name itself is the first candidate, with the number appended only if it is
        // taken.
        var result = baseName;
        while (modelFileNameMap.ContainsKey(result.ToLower()))
        {
            num++;
            result = $"{baseName} {num}";
        }

        return result;
    }

    /// <summary>
    /// The key is not lower-cased here, so callers must pass a lower-case name to match the map's
    /// keys.
    /// </summary>
    public LDrawModel GetSubModelForModelFileName(string modelFileName)
    {
        return modelFileNameMap.ContainsKey(modelFileName) ? modelFileNameMap[modelFileName] : null;
    }
    
    public void DisposeCachedMesh()
    {
        foreach (var model in models)
        {
            model.DisposeGeneratedMesh();
        }
    }

    /// <summary>
    /// Maps lower-cased file names to models; the first model added, normally the main one, is
    /// never included.
    /// </summary>
    Dictionary<string, LDrawModel> modelFileNameMap;    
    
    /// <summary>
    /// Filled only by AddCustomModel and exposed as CustomNameToPathTypeMap.
    /// </summary>
    Dictionary<string, LDrawPathLibrary.PathType> nameToPathTypeMap;
}
