/*
 * Maps LDraw part names to absolute file paths, using tab-separated index files in the LDraw home
 * and new-parts directories plus direct scans of custom part folders. initFromLocal clears and
 * refills every map; the constructor calls it, and so does each change of LibraryMode, which picks
 * which index files are read. Lookups first reduce a part reference to a bare file name with
 * extractFileNameFromPath, keeping an "s/" prefix for subparts. They then try the standard or LOD1
 * map before the custom map. The Generate methods write the new-parts index files that the load
 * methods read back, and Instance lazily builds one shared object under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Unity.Profiling;
using Script.Profiling;
using Script.Supports;
using Script.Services;
using StudioPath = Script.Supports.StudioPath;


// 这个类在_instance == null的时候，表示该类还没有被初始化，需要的时候就去new一个初始化
public class LDrawPathLibrary { // render file path
    /// <summary>
    /// Assigned at the end of every constructor call, so the most recently constructed library
    /// becomes the shared one, whether or not it came through Instance.
    /// </summary>
    private static LDrawPathLibrary _instance;
    private readonly CustomPartsManager _customPartsManager;
    private readonly string _lDrawHomeDirectory;
    private readonly string _newPartsDirectory;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;

    public enum PathType { None, Parts, P, Parts_S }
    /// <summary>
    /// Filled together with customNameToPathMap, so both always hold the same keys;
    /// IsCustomPartsUpdated compares these times to detect edited custom files.
    /// </summary>
    private Dictionary<string, DateTime> customNameToLastModifiedTime; // lowercase file name to last modified time
    private Dictionary<string, string> customNameToPathMap;

    /// <summary>
    /// Cleared and refilled only by LoadCustomParts; getPathType falls back to it when a name is
    /// not in the standard index.
    /// </summary>
    public Dictionary<string, PathType> customNameToPathTypeMap;
    /// <summary>
    /// Keys are taken verbatim from the first column of the cachedLibraryPath_N file, while
    /// getPartPath lowercases its query before looking up.
    /// </summary>
    private Dictionary<string, string> nameToPathMap;
    /// <summary>
    /// Filled from cachedLibraryPath_LOD1h or _LOD1l in both directories, with values already
    /// joined to their root directory; read only when getPartPath is called with isLOD1.
    /// </summary>
    private Dictionary<string, string> nameToPathMap_LOD1;
    /// <summary>
    /// Always read from the _2 index files whatever the mode; getPartPathForRender looks it up
    /// without lowercasing.
    /// </summary>
    private Dictionary<string, string> nameToPathMap_Render;
    private Dictionary<string, PathType> nameToPathTypeMap;

    /// <summary>
    /// Default 4 selects the "_2" main index and the "h" LOD1 index.
    /// </summary>
    private int libraryMode = 4;

    /// <summary>
    /// The maps must be created before initFromLocal runs, because it clears them and then fills
    /// them from the two directories.
    /// </summary>
    public LDrawPathLibrary(CustomPartsManager customPartsManager, StudioPath.LDrawHomeDirectory lDrawHomeDirectory, StudioPath.NewPartsDirectory newPartsDirectory, INewPartsUpdatePathList newPartsUpdatePathList) {
        this.nameToPathMap = new Dictionary<string, string>();
        this.nameToPathMap_LOD1 = new Dictionary<string, string>();
        this.nameToPathMap_Render = new Dictionary<string, string>();
        this.customNameToPathMap = new Dictionary<string, string>();
        this.nameToPathTypeMap = new Dictionary<string, PathType>();
        this.customNameToPathTypeMap = new Dictionary<string, PathType>();
        this.customNameToLastModifiedTime = new Dictionary<string, DateTime>();
        this._customPartsManager = customPartsManager;
        this._lDrawHomeDirectory = lDrawHomeDirectory.Path;
        this._newPartsDirectory = newPartsDirectory.Path;
        this._newPartsUpdatePathList = newPartsUpdatePathList;

        this.initFromLocal();
        _instance = this;
    }

    public static LDrawPathLibrary Instance {
        get {
            // The lock makes the null check and the creation one step, so two threads cannot both
            // build a library on first access.
            lock (syncRoot) {
                if (_instance == null) {
                    _instance = new LDrawPathLibrary(CustomPartsManager.Instance, StudioPathBase<StudioPath.LDrawHomeDirectory>.Instance, StudioPathBase<StudioPath.NewPartsDirectory>.Instance, NewPartsUpdatePathList.Instance);
                }

                return _instance;
            }
        }
    }

    public int LibraryMode {
        get => libraryMode;
        set {
            // Setting the same mode again is a no-op, so callers can assign it freely without
            // re-reading every index file from disk.
            if (libraryMode != value) { // It's changing from a model view to another model view or from render to model
                libraryMode = value;
                this.initFromLocal();
            }
        }
    }

    public string CurrentOpenDirectoryPath { get; set; }

    private static readonly object syncRoot = new object();
    private static readonly ProfilerMarker s_ExtractFileNameFromPathMarker = new ProfilerMarker("LDrawPathLibrary.ExtractFileNameFromPath");
    private static readonly ProfilerMarker s_GetPartPathInCurrentDirectoryMarker = new ProfilerMarker("LDrawPathLibrary.GetPartPathInCurrentDirectory");
    private static readonly ProfilerMarker s_GetPartPathInSubmodelPaletteDataDirectoryMarker = new ProfilerMarker("LDrawPathLibrary.GetPartPathInSubmodelPaletteDataDirectory");
    private static readonly ProfilerMarker s_GetPartPathMarker = new ProfilerMarker("LDrawPathLibrary.GetPartPath");
    private static readonly ProfilerMarker s_GetPartPathDictLookupMarker = new ProfilerMarker("GetPartPath Dict Lookup");
    private static readonly ProfilerMarker s_PartPathNameToLowerMarker = new ProfilerMarker("PartName ToLower");
    private static readonly ProfilerMarker s_PartPathConcatMarker = new ProfilerMarker("PartPath Concatenation");
    /// <summary>
    /// Chooses the main index file suffix: mode 0 or 1 gives "_0", 2 or 3 gives "_1", and any other
    /// value, including the default 4, gives "_2", so mode 4 reads cachedLibraryPath_2.txt.
    /// </summary>
    private string GetLODPostfix() {
        switch (libraryMode) {
            case 0:
            case 1:
                return "_0";
            case 2:
            case 3:
                return "_1";
        }
        return "_2";
    }

    private static readonly ProfilerMarker s_ProfilerMarkerInitFromLocal = new ProfilerMarker("LDrawPathLibrary.InitFromLocal");
    public void initFromLocal() {
        using (s_ProfilerMarkerInitFromLocal.Auto()) {
            // The custom path-type map is not cleared here; LoadCustomParts at the end clears it
            // along with the other custom maps.
            this.nameToPathMap.Clear();
            this.nameToPathMap_LOD1.Clear();
            this.nameToPathMap_Render.Clear();
            this.nameToPathTypeMap.Clear();

            this.customNameToPathMap.Clear();
            this.customNameToLastModifiedTime.Clear();

            // Load local from cached library path
            var cachedFile = Path.Combine(this._lDrawHomeDirectory, "cachedLibraryPath" + GetLODPostfix() + ".txt");
            // The home directory is loaded first. Entries are assigned by indexer, so a name
            // present in both indexes ends up with the new-parts path loaded next.
            this.loadCachedLdrawPathLibrary(cachedFile, this._lDrawHomeDirectory);

            cachedFile = Path.Combine(this._newPartsDirectory, "cachedLibraryPath" + GetLODPostfix() + ".txt");
            this.loadCachedLdrawPathLibrary(cachedFile, this._newPartsDirectory);

            // Load index for lod1
            if(!this.LoadIndexForLOD1(this._lDrawHomeDirectory)) {
                // Only the home directory's LOD1 result is logged; the new-parts call below
                // ignores its return value.
                UnityEngine.Debug.LogException(new Exception("Failed to load index LOD1: " + this._lDrawHomeDirectory));
            }
            
            this.LoadIndexForLOD1(this._newPartsDirectory);

            if (!this.LoadIndexForRender()) {
                UnityEngine.Debug.LogException(new Exception("Failed to load index For Render"));
            }

            // Custom parts are loaded last, but lookups check the standard maps first, so a custom
            // file resolves only when its name is absent from the index.
            this.LoadCustomParts();
        }
    }

    /// <summary>
    /// Reads the _2 index from both directories, with later files overwriting earlier names. Each
    /// path is resolved against the directory of the index file it came from. Any exception clears
    /// the whole render map, including entries from the first file, and returns false. Otherwise
    /// the result is true only if at least one entry was loaded.
    /// </summary>
    public bool LoadIndexForRender() {
        var candidates = new List<string>();
        candidates.Add(Path.Combine(this._lDrawHomeDirectory, "cachedLibraryPath_2.txt"));
        candidates.Add(Path.Combine(this._newPartsDirectory, "cachedLibraryPath_2.txt"));

        foreach(var cachedLibraryPath in candidates) {
            if(!File.Exists(cachedLibraryPath))
                continue;
            string[] lines = File.ReadAllLines(cachedLibraryPath, Encoding.UTF8);
            if(lines.Length == 0) continue;
            lines[0].Trim(); // file type, HighModel or LowModel
            try {
                // The loop starts at the first line as well; a line without a tab yields a single
                // field and is skipped by the length check below.
                for(int indexLine = 0; indexLine < lines.Length; indexLine++) {
                    var splitResults = lines[indexLine].Split('\t');
                    // Only the first two fields are used; a third path-type column, as written by
                    // GenerateIndexForNewPartsFolder, is ignored here.
                    if(splitResults.Length >= 2) {
                        var name = splitResults[0];
                        var path = Path.Combine(Path.GetDirectoryName(cachedLibraryPath), splitResults[1]);
                        this.nameToPathMap_Render[name] = path;
                    }
                }
            }
            catch(Exception ) {
                this.nameToPathMap_Render.Clear(); return false;
            }
        }

        return this.nameToPathMap_Render.Count != 0;
    }
    
    /// <summary>
    /// Mode 4 or above reads cachedLibraryPath_LOD1h.txt and lower modes read _LOD1l.txt. Blank
    /// lines are skipped. A non-blank line without a tab throws at results[1], which returns false
    /// but keeps the entries already added, since the map is not cleared here.
    /// </summary>
    public bool LoadIndexForLOD1(string rootPath) {
        var lodPostFix = this.libraryMode >= 4 ? "h" : "l";
        var cachedLibraryPath = Path.Combine(rootPath, "cachedLibraryPath_LOD1" + lodPostFix + ".txt");
        if(!FileSystemService.Instance.FileExists(cachedLibraryPath)) {
            return false;
        }
        var lines = File.ReadAllLines(cachedLibraryPath);
        try {
            foreach (var l in lines) {
                if(!string.IsNullOrEmpty(l.Trim())) {
                    var results = l.Split('\t');
                    this.nameToPathMap_LOD1[results[0]] =
                        Path.Combine(rootPath, results[1].Trim());
                }
            }
        } catch {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes two LOD1 index files into the new-parts directory: pass 3 scans each subfolder's
    /// "p/4" into the "l" file, and pass 4 scans "p" into the "h" file. Subfolders are walked in
    /// sorted order and assigned by indexer, so for a duplicate name the last subfolder wins. Each
    /// line is "name&lt;TAB&gt;relative path", with no type column.
    /// </summary>
    public void GenerateIndexForNewPartsFolder_LOD1() {
        var fileSystemService = FileSystemService.Instance;
        for (var lod = 3; lod <= 4; lod++) {
            string lodLibrarySubfolderPath;
            if (lod < 4)
                lodLibrarySubfolderPath = "p/4";
            else
                lodLibrarySubfolderPath = "p";
            var fileName2ContentPath = new Dictionary<string, string>();
            var sortedFolders = this._newPartsUpdatePathList.GetSortedNewPartsSubFolders();
            foreach (var subfolder in sortedFolders) {
                var targetLibrary = Path.Combine(subfolder, lodLibrarySubfolderPath);
                if (fileSystemService.DirectoryExists(targetLibrary)) {
                    foreach (var filePath in fileSystemService.EnumerateFiles(targetLibrary)) {
                        // Separators are normalized to "/" before extraction, because
                        // extractFileNameFromPath only looks for forward slashes; the key is not
                        // lowercased.
                        var key = extractFileNameFromPath(filePath.Replace("\\", "/").Trim());
                        fileName2ContentPath[key] = Path.GetRelativePath(this._newPartsDirectory, filePath);
                    }
                }
            }
            var lodPostFix = lod >= 4 ? "h" : "l";
            var string_library_path = Path.Combine(this._newPartsDirectory, "cachedLibraryPath_LOD1" + lodPostFix + ".txt");
            var sb = new StringBuilder();

            foreach (var kv in fileName2ContentPath) {
                sb.Append(kv.Key + "\t" + kv.Value + "\n");
            }
            File.WriteAllText(string_library_path, sb.ToString(), Encoding.UTF8);
        }

    }

    /// <summary>
    /// Produces cachedLibraryPath_0, _1 and _2 in the new-parts directory, one per main-index LOD.
    /// </summary>
    public void GenerateIndexForNewPartsFolder() {
        for (var lod = 0; lod < 3; lod++) 
            this.GenerateIndexForNewPartsFolder(lod);
    }

    /// <summary>
    /// Builds one main index for the given LOD. The sorted subfolder list is reversed, so the last
    /// folder in sorted order is searched first. Within each folder, the subNames order decides
    /// priority, because the ContainsKey check keeps the first file found for a name.
    /// </summary>
    private void GenerateIndexForNewPartsFolder(int lod) {
        var fileSystemService = FileSystemService.Instance;
        var filename = "";
        var path = Path.Combine(this._newPartsDirectory,
            string.Format("cachedLibraryPath_{0}.txt", lod));
        var nameToPathList = new Dictionary<string, string>();
        var nameToPathType = new Dictionary<string, PathType>();
        var newPartsSubFolder = new List<string>(this._newPartsUpdatePathList.GetSortedNewPartsSubFolders());
        newPartsSubFolder.Reverse();
        var subNames = new List<string>();

        // Each LOD prefers a different variant: LOD 2 checks "p/48" before "p", LOD 1 checks "p"
        // before "p/48", and LOD 0 tries "p/8" first, each ahead of the part folders and "LEGO".
        if (lod == 2) {
            subNames.Add(@"p/48");
            subNames.Add(@"p");
            subNames.Add(@"UnOfficial/p/48");
            subNames.Add(@"UnOfficial/p");
            subNames.Add(@"parts/s/48");
            subNames.Add(@"parts/s");
            subNames.Add(@"parts");
            subNames.Add(@"UnOfficial/parts/s/48");
            subNames.Add(@"UnOfficial/parts/s");
            subNames.Add(@"UnOfficial/parts");
            subNames.Add(@"LEGO");
        } else if (lod == 1) {
            subNames.Add(@"p");
            subNames.Add(@"p/48");
            subNames.Add(@"UnOfficial/p");
            subNames.Add(@"UnOfficial/p/48");
            subNames.Add(@"parts/s");
            subNames.Add(@"parts/s/48");
            subNames.Add(@"parts");
            subNames.Add(@"UnOfficial/parts/s");
            subNames.Add(@"UnOfficial/parts/s/48");
            subNames.Add(@"UnOfficial/parts");
            subNames.Add(@"LEGO");
        } else {
            subNames.Add(@"p/8");
            subNames.Add(@"p");
            subNames.Add(@"p/48");
            subNames.Add(@"UnOfficial/p/8");
            subNames.Add(@"UnOfficial/p");
            subNames.Add(@"UnOfficial/p/48");
            subNames.Add(@"parts/s");
            subNames.Add(@"parts/s/48");
            subNames.Add(@"parts");
            subNames.Add(@"UnOfficial/parts/s");
            subNames.Add(@"UnOfficial/parts/s/48");
            subNames.Add(@"UnOfficial/parts");
            subNames.Add(@"LEGO");
        }

        foreach (var rootFolder in newPartsSubFolder) {
            for (int j = 0; j < subNames.Count; j++) {
                // Backslashes become "/" so the EndsWith checks below and extractFileNameFromPath
                // see forward slashes only.
                var folderPath = Path.Combine(rootFolder, subNames[j].Replace("\\", "/"));
                folderPath = folderPath.Replace("\\", "/");
                if (fileSystemService.DirectoryExists(folderPath)) {
                    foreach (var dat_file in fileSystemService.EnumerateFiles(folderPath)) {
                        filename = extractFileNameFromPath(dat_file.Replace("\\", "/").Trim());
                        if (!nameToPathList.ContainsKey(filename)) {
                            nameToPathList.Add(filename, Path.GetRelativePath(this._newPartsDirectory, dat_file).Replace("\\", "/").Trim());
                            PathType pathType = PathType.None;
                            // The type comes from the folder, not the file. For example,
                            // "root/parts/s/48" gives Parts_S, "root/UnOfficial/parts" gives
                            // Parts, and every p folder or "LEGO" gives P.
                            if (folderPath.EndsWith("/s") || folderPath.EndsWith("/s/48")) {
                                pathType = PathType.Parts_S;
                            } else if (folderPath.EndsWith("/parts")) {
                                pathType = PathType.Parts;
                            } else {
                                pathType = PathType.P;
                            }
                            nameToPathType.Add(filename, pathType);
                        }
                    }
                }
            }
        }
        var sb = new StringBuilder();
        foreach (var k in nameToPathList.Keys) {
            // The type column is written as the enum name, which loadCachedLdrawPathLibrary parses
            // back by exact string comparison.
            sb.Append(k + "\t" + nameToPathList[k] + "\t" + nameToPathType[k] + "\n");
        }
        Directory.CreateDirectory(StudioPathBase<StudioPath.CachedApplicationDataDirectory>.Instance.Path);
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
    }
    /// <summary>
    /// A missing or empty file only logs a warning and leaves the maps as they are. Each line needs
    /// at least two tab-separated fields; shorter lines are logged and skipped. The third field
    /// maps "Parts_S" and "Parts" to their enum values, and anything else, including a missing
    /// field, becomes P, so this loader never stores None.
    /// </summary>
    private void loadCachedLdrawPathLibrary(string cachedFilePath, string rootFolderPath) {
        void LogLineException(string line, string context) {
            // The file is reported relative to Application.dataPath to keep the message short.
            var dataPath = Path.GetRelativePath(UnityEngine.Application.dataPath, cachedFilePath);
            UnityEngine.Debug.LogException(new Exception(
                "Error parsing " + context + " from line: " + line + "\n in file: " + dataPath));
        }

        if (!File.Exists(cachedFilePath)) {
            UnityEngine.Debug.LogWarning("Failed to load cached LDraw path library at " + cachedFilePath +
                                         " because it does not exist.");
            return;
        }

        string filename, path;
        var lines = File.ReadAllLines(cachedFilePath, Encoding.UTF8);
        if (lines.Length == 0) {
            UnityEngine.Debug.LogWarning("Failed to load cached LDraw path library at " + cachedFilePath +
                                         " because it is empty.");
            return;
        }

        for (var current_line = 0; current_line < lines.Length; current_line++) {
            var line = lines[current_line];
            var splitResults = line.Split('\t');
            if (splitResults.Length < 2) {
                LogLineException(line, "token");
                continue;
            }

            filename = splitResults[0];
            path = Path.Combine(rootFolderPath, splitResults[1]);
            var ptStr = splitResults.Length > 2 ? splitResults[2] : "";
            this.nameToPathMap[filename] = path;
            PathType pathType = PathType.None;
            if (ptStr.Equals("Parts_S")) {
                pathType = PathType.Parts_S;
            } else if (ptStr.Equals("Parts")) {
                pathType = PathType.Parts;
            } else {
                pathType = PathType.P;
            }
            this.nameToPathTypeMap[filename] = pathType;
        }
    }

    /// <summary>
    /// Returns null when no directory is open or the file is absent. A separator is added only if
    /// the directory does not already end with one; for example, "models" and "3001.dat" give
    /// "models/3001.dat" where "/" is the separator. partName is used as given, without extraction
    /// or lowercasing.
    /// </summary>
    public string getPartPathInCurrentDirectory(string partName) {
        using (s_GetPartPathInCurrentDirectoryMarker.Auto()) {
            if (this.CurrentOpenDirectoryPath == null)
                return null;

            string fullPath;
            using (s_PartPathConcatMarker.Auto()) {
                fullPath = this.CurrentOpenDirectoryPath.EndsWith($"{Path.DirectorySeparatorChar}")
                    ? this.CurrentOpenDirectoryPath + partName
                    : this.CurrentOpenDirectoryPath + Path.DirectorySeparatorChar + partName;
            }

            using (Script.Profiling.SharedProfilerMarkers.FileIOMarker.Auto()) {
                if (!File.Exists(fullPath))
                    return null;
            }

            return fullPath;
        }
    }

    public string getPartPathInSubmodelPaletteDataDirectory(string partName) {
        using (s_GetPartPathInSubmodelPaletteDataDirectoryMarker.Auto()) {
            string fullPath;
            using (s_PartPathConcatMarker.Auto()) {
                // Plain concatenation without a separator, so this relies on the palette directory
                // string already ending with one.
                fullPath = StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + partName;
            }

            using (Script.Profiling.SharedProfilerMarkers.FileIOMarker.Auto()) {
                if (!File.Exists(fullPath))
                    return null;
            }

            return fullPath;
        }
    }

    /// <summary>
    /// Reduces the reference to its file name, lowercases it, then tries the LOD1 or main map
    /// depending on isLOD1; both branches fall back to custom parts and return null if nothing
    /// matches. For example, "parts/s/3001s01.dat" becomes "s/3001s01.dat".
    /// </summary>
    public string getPartPath(string partName, bool isLOD1 = false) {
        using (s_GetPartPathMarker.Auto()) {
            partName = extractFileNameFromPath(partName);
            using (s_PartPathNameToLowerMarker.Auto())
                partName = partName.ToLower();

            using (s_GetPartPathDictLookupMarker.Auto()) {
                if (!isLOD1) {
                    if (this.nameToPathMap.TryGetValue(partName, out var path))
                        return path;
                    if (this.customNameToPathMap.TryGetValue(partName, out path))
                        return path;
                } else {
                    if (this.nameToPathMap_LOD1.TryGetValue(partName, out var path))
                        return path;
                    if (this.customNameToPathMap.TryGetValue(partName, out path))
                        return path;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Uses the extracted name without lowercasing, so it matches only keys written in the same
    /// case in the _2 index.
    /// </summary>
    public string getPartPathForRender(string partName) {
        var filename = extractFileNameFromPath(partName);
        if (this.nameToPathMap_Render.TryGetValue(filename, out var path))
            return path;

        return null;
    }

    /// <summary>
    /// Keeps an "s/" subpart prefix only when "s/" starts the string or follows a "/", and
    /// collapses "s/48/" to "s/". For example, "s/48/x.dat" gives "s/x.dat", "parts/s/y.dat" gives
    /// "s/y.dat", and "bricks/3001.dat" falls through to "3001.dat". Matching is case-sensitive and
    /// ignores backslashes.
    /// </summary>
    public static string extractFileNameFromPath(string filePath) {
        using (s_ExtractFileNameFromPathMarker.Auto()) {
            // 处理部件引用中包含分面路径的情况
            var index = filePath.LastIndexOf("s/");
            if (index == 0) {
                filePath = filePath.Substring(index);
                if (filePath.StartsWith("s/48/"))
                    filePath = "s/" + filePath.Substring(5);
                return filePath;
            }

            if (index > 0 && filePath.Substring(index - 1).StartsWith("/")) {
                filePath = filePath.Substring(index);
                if (filePath.StartsWith("s/48/"))
                    filePath = "s/" + filePath.Substring(5);
                return filePath;
            }

            index = filePath.LastIndexOf('/');
            if (index == -1)
                return filePath;
            // A lone "/" is returned unchanged instead of becoming an empty string.
            if (index == 0 && filePath.Length == 1)
                return filePath;
            return filePath.Substring(index + 1);
        }
    }

    /// <summary>
    /// Since both loaders always assign a concrete type, None here means the name is in neither the
    /// standard nor the custom index.
    /// </summary>
    public PathType getPathType(string partName) {
        var p = extractFileNameFromPath(partName).ToLower();
        if (this.nameToPathTypeMap.TryGetValue(p, out var path))
            return path;

        if (this.customNameToPathTypeMap.TryGetValue(p, out path))
            return path;

        return PathType.None;
    }

    /// <summary>
    /// Rescans the custom folders into fresh maps and reports true on a different count, a new or
    /// moved name, or a changed last write time. It does not replace the stored maps;
    /// LoadCustomParts must be called to adopt the new scan.
    /// </summary>
    public bool IsCustomPartsUpdated() {
        var _customNameToPathMap = new Dictionary<string, string>();
        var _customNameToPathTypeMap = new Dictionary<string, PathType>();
        var _customNameToLastModifiedTime = new Dictionary<string, DateTime>();

        this._LoadCustomParts(_customNameToPathMap, _customNameToLastModifiedTime, _customNameToPathTypeMap);

        if (_customNameToPathMap.Count != this.customNameToPathMap.Count)
            return true;

        foreach (var ite in _customNameToPathMap) {
            if (!this.customNameToPathMap.TryGetValue(ite.Key, out var path))
                return true;

            if (ite.Value != path)
                return true;
        }

        foreach (var ite in _customNameToLastModifiedTime) {
            if (!this.customNameToLastModifiedTime.TryGetValue(ite.Key, out var path))
                return true;

            if (ite.Value != path)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Folders are scanned in the manager's list order, and only their top-level files are read;
    /// missing folders are skipped. Names are lowercased, and the first folder holding a name wins.
    /// Because both maps are filled inside the same ContainsKey guard, the time map's Add never
    /// meets a duplicate key.
    /// </summary>
    private void _LoadCustomParts(Dictionary<string, string> customNameToPathMap,
        Dictionary<string, DateTime> customNameToLastModifiedTime, Dictionary<string, PathType> customNameToPathTypeMap) {
        var customPartFoldersByOrder = new List<string>(this._customPartsManager.GetCustomFolderPathList());
        for (var i = 0; i < customPartFoldersByOrder.Count; i++) {
            var partialPath = customPartFoldersByOrder[i];
            var folderPath = partialPath.Replace("\\", "/");

            if (!Directory.Exists(folderPath))
                continue;
            foreach (var dat_file in Directory.GetFiles(folderPath)) {
                var fileName = extractFileNameFromPath(dat_file.Replace("\\", "/").Trim());
                fileName = fileName.ToLower();
                if (!customNameToPathMap.ContainsKey(fileName)) {
                    customNameToPathMap.Add(fileName, dat_file.Replace("\\", "/").Trim());
                    customNameToLastModifiedTime.Add(fileName, File.GetLastWriteTime(dat_file));
                    PathType pathType = PathType.None;
                    if (folderPath.EndsWith("/s") || folderPath.EndsWith("/s/48")) {
                        pathType = PathType.Parts_S;
                    } else if (folderPath.EndsWith("/parts")) {
                        pathType = PathType.Parts;
                    } else {
                        pathType = PathType.P;
                    }

                    customNameToPathTypeMap[fileName] = pathType;
                }
            }
        }
    }

    /// <summary>
    /// All three custom maps are cleared before the rescan, so removed files disappear instead of
    /// lingering from an earlier load.
    /// </summary>
    public void LoadCustomParts() {
        this.customNameToPathMap.Clear();
        this.customNameToLastModifiedTime.Clear();
        this.customNameToPathTypeMap.Clear();
        this._LoadCustomParts(this.customNameToPathMap, this.customNameToLastModifiedTime, this.customNameToPathTypeMap);
    }
}
