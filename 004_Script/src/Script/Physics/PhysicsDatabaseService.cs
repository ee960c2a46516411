/*
 * Maps part file names to physics lists using three databases, taking for each key the first one
 * that holds it: the loaded file's own physics, then the user's custom directory, then the
 * library. InitializeModelIdToPathMap fills the library from the LDraw home folder and from each
 * new-parts update folder, then reloads the custom directory. Subclasses call it, and the
 * protected LoadCustomPhysics, from their Initialize and LoadCustomPhysics. Both record the file
 * extension, which ToKey adds to every looked-up name, so lookups made before either call use
 * names without an extension.
 */
using System.Collections.Generic;
using System.IO;
using Script.Services;
using Script.Supports;
using Studio.Connectivity;

namespace Script.Physics
{
    /// <summary>
    /// Physics lists per part file, from three databases looked up in turn: the custom physics of the
    /// loaded file, the user's custom directory, and the library with its update folders.
    /// </summary>
    public abstract class PhysicsDatabaseService<TDatabase, TPhysics, TPhysicsFile> : IPhysicsDatabaseService<TPhysics, TPhysicsFile>
        where TDatabase : PhysicsDatabase<TPhysics, TPhysicsFile>
        where TPhysicsFile : PhysicsFile
    {
        protected IFileSystemService _fileSystemService;
        protected string _lDrawHomeDirectory;
        protected INewPartsUpdatePathList _newPartsUpdatePathList;
        protected TDatabase _defaultDatabase;
        protected TDatabase _customDatabase;
        protected TDatabase _loadedFileCustomDatabase;
        /// <summary>
        /// Set by the two load methods and appended by ToKey; null until one of them has run.
        /// </summary>
        private string _extension;

        /// <summary>
        /// Because this is a static in a generic class, each closed generic type has its own
        /// Instance.
        /// </summary>
        public static IPhysicsDatabaseService<TPhysics, TPhysicsFile> Instance { get; protected set; }

        /// <summary>
        /// Tracks only the library database, not the two custom ones.
        /// </summary>
        public bool IsLoadingItems => _defaultDatabase.IsLoading;

        public abstract void LoadCustomPhysics();
        public abstract void Initialize();

        public void Clear()
        {
            _defaultDatabase.Clear();
            _customDatabase.Clear();
            _loadedFileCustomDatabase.Clear();
        }

        /// <summary>
        /// True when the model's physics is read or it has none; false while its file is still being read.
        /// </summary>
        public bool IsPhysicsForModelLoaded(string modelFileName)
        {
            // No name means there is nothing to wait for, so the result is true.
            if (modelFileName == null)
                return true;
            var key = ToKey(modelFileName);
            var database = FindDatabase(key);
            // A name found in no database has no physics to wait for, so the result is also true.
            return database == null || database.EnsureLoaded(key);
        }

        public List<TPhysics> GetPhysicsListForModel(string modelFileName)
        {
            if (modelFileName == null)
                return null;
            var key = ToKey(modelFileName);
            var database = FindDatabase(key);
            // Null for a null name, for a name found in no database, or when TryGetPhysics finds
            // nothing.
            return database != null && database.TryGetPhysics(key, out var list) ? list : null;
        }

        public void UpdateLoadedFileCustomPhysics(Dictionary<string, TPhysicsFile> customPhysicsDic)
        {
            // Each call replaces the whole set; passing null just empties it.
            _loadedFileCustomDatabase.Clear();
            if (customPhysicsDic == null)
                return;
            foreach (var pair in customPhysicsDic)
                _loadedFileCustomDatabase.SetPhysics(pair.Key.ToLower(), pair.Value);
        }

        protected void LoadCustomPhysics(string customDirectory, string extension)
        {
            _extension = extension;
            // The database is cleared first, so a missing or empty directory leaves no stale
            // custom entries.
            _customDatabase.Clear();
            if (string.IsNullOrEmpty(customDirectory) || !_fileSystemService.DirectoryExists(customDirectory))
                return;
            foreach (var path in _fileSystemService.EnumerateFiles(customDirectory))
            {
                var name = Path.GetFileName(path).ToLower();
                // Names starting with a dot are skipped here but not in AddDirectory; in both
                // places names are lowercased and paths use forward slashes.
                if (!name.StartsWith(".") && name.EndsWith(extension))
                    _customDatabase.SetPath(name, path.Replace("\\", "/"));
            }
        }

        /// <summary>
        /// Library files first; update folders in sorted order override them; then the custom directory.
        /// </summary>
        protected void InitializeModelIdToPathMap(string directoryName, string extension, string customDirectory)
        {
            _extension = extension;
            _defaultDatabase.Clear();
            // A null home folder is taken as empty, which leaves just directoryName as the path.
            AddDirectory(Path.Combine(_lDrawHomeDirectory ?? string.Empty, directoryName), extension);
            // Without an update path list, or when it has no updates directory, only the library
            // is read.
            if (_newPartsUpdatePathList != null && _newPartsUpdatePathList.HasUpdatesDirectory)
                foreach (var folder in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                    AddDirectory(Path.Combine(folder, directoryName), extension);
            // The custom directory is reloaded after the library, which also resets _extension to
            // the same value.
            LoadCustomPhysics(customDirectory, extension);
        }

        private void AddDirectory(string directory, string extension)
        {
            if (!_fileSystemService.DirectoryExists(directory))
                return;
            foreach (var path in _fileSystemService.EnumerateFiles(directory))
            {
                var name = Path.GetFileName(path).ToLower();
                if (name.EndsWith(extension))
                    _defaultDatabase.SetPath(name, path.Replace("\\", "/"));
            }
        }

        private TDatabase FindDatabase(string key)
        {
            // The first database holding the key wins, so a loaded file's physics hides the custom
            // directory's, which in turn hides the library's.
            if (_loadedFileCustomDatabase.Contains(key))
                return _loadedFileCustomDatabase;
            if (_customDatabase.Contains(key))
                return _customDatabase;
            return _defaultDatabase.Contains(key) ? _defaultDatabase : null;
        }

        /// <summary>
        /// "3001.dat" becomes "3001.conn" (or ".col"); a part with a base part uses the base part's file.
        /// </summary>
        private string ToKey(string modelFileName)
        {
            var name = modelFileName.ToLower();
            // The mapping is looked up with the name as given; when there is no manager, no
            // base-part redirect happens.
            var baseInfo = PartIdInfoManager.Instance?.GetFirstMappingInfoFromLDraw(modelFileName);
            // Only parts whose studio number differs from their base's are redirected; if the base
            // has no mapping, the part's own name is kept.
            if (baseInfo != null && baseInfo.studioItemNo != baseInfo.baseStudioItemNo)
            {
                var info = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(baseInfo.baseStudioItemNo);
                if (info != null)
                    name = info.ldrawItemNo.ToLower();
            }
            if (name.EndsWith(".dat"))
                name = name.Substring(0, name.Length - 4);
            // Example with _extension ".conn": "3001.DAT" becomes "3001" and then "3001.conn",
            // while "3001.conn" stays as it is.
            return _extension == null || name.EndsWith(_extension) ? name : name + _extension;
        }
    }
}
