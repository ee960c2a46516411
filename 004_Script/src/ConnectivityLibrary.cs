/*
 * Keeps a process-wide map from connectivity file names to paths, and a cache of parsed
 * connectivity lists keyed by the same names. The path map is built at construction from three
 * sources in order: the LDraw home "connectivity" folder, then update subfolders that overwrite
 * earlier names, then a custom folder that only adds missing names. isConnectivityForModelLoaded
 * resolves a part to its base part's .conn name, parses that file on first request and stores the
 * list. getConnectivityForName resolves the same way but only reads the caches, so it finds a list
 * only after the loader has run for that part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ConnectivityLibrary
{
    #region manage singleton instance
    static ConnectivityLibrary _instance = null;
	private readonly Script.Services.IFileSystemService _fileSystemService;
	private readonly Script.Supports.INewPartsUpdatePathList _newPartsUpdatePathList;
	private readonly string _lDrawHomeDirectory;

	static object syncRoot = new System.Object();

	/// <summary>
	/// Created on first access with the application-wide services. Construction, and with it the
	/// directory scan, runs inside the lock.
	/// </summary>
	public static ConnectivityLibrary Instance
    {
        get {
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new ConnectivityLibrary(Script.Services.FileSystemService.Instance, Script.Supports.StudioPath.LDrawHomeDirectory.Instance, Script.Supports.NewPartsUpdatePathList.Instance);
            }
        return _instance; }
    }

    private Dictionary<string, List<IConnectivity>> loadedConnectivityMap;
	/// <summary>
	/// getConnectivityForName falls back to this map when the main map holds no list for a name.
	/// clear empties it outside the lock.
	/// </summary>
	public Dictionary<string, List<IConnectivity>> loadedCustomConnectivityMap;

    public Dictionary<string, List<IConnectivity>> LoadedConnectivityMap
    {
        get
        {
            lock (syncRoot)
            {
                // The lock covers only fetching the reference; callers get the live dictionary.
                return loadedConnectivityMap;
            }
        }
    }

    #endregion

    public const string ConnectivityDirectoryName = "connectivity";

    /// <summary>
    /// The name to path map.
    /// </summary>
    Dictionary<string, string> nameToPathMap;

    public ConnectivityLibrary(Script.Services.IFileSystemService fileSystemService, Script.Supports.StudioPath.LDrawHomeDirectory lDrawHomeDirectory, Script.Supports.INewPartsUpdatePathList newPartsUpdatePathList)
    {
        loadedConnectivityMap = new Dictionary<string, List<IConnectivity>>();
		loadedCustomConnectivityMap = new Dictionary<string, List<IConnectivity>> ();
		this._fileSystemService = fileSystemService;
		this._lDrawHomeDirectory = lDrawHomeDirectory.Path;
		this._newPartsUpdatePathList = newPartsUpdatePathList;
		initModelNameToPathMap();
    }

    public List<IConnectivity> getConnectivityForName(string modelFileName)
    {
        if (modelFileName == null)
        {
            return null;
        }

		// The key is lowercased, but a base-part name found below replaces it exactly as stored.
		string lowerPartName = modelFileName.ToLower ();

        // use the 'base' part name of the part.
        PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(modelFileName);
        if (partInfo != null)
        {
            PartInfo p = partInfo;
            // Walks the base-item chain until an item is its own base or a lookup fails, keeping
            // the LDraw name of the last item found. Example: A based on B, B on C and C on C
            // gives C's name; if B is not found, the lowered original name stays.
            while(p != null && !p.studioItemNo.Equals(p.baseStudioItemNo))
            {
                p = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(p.baseStudioItemNo);

                if (p != null)
                {
                    lowerPartName = p.ldrawItemNo;
                }
            }
		} 

		// Replace changes every ".dat" in the name, so "3001.dat" becomes "3001.conn". Names with
		// another suffix stay as they are and must match a key exactly.
		if (lowerPartName.EndsWith (".dat"))
        {
			lowerPartName = lowerPartName.Replace(".dat", ".conn");
        }


		List<IConnectivity> availableConnectivities = null;
		lock (syncRoot)
		{
			// A stored null, which isConnectivityForModelLoaded records for a part with no file,
			// counts as missing, so the custom map is tried.
			if (!loadedConnectivityMap.TryGetValue (lowerPartName, out availableConnectivities) || availableConnectivities == null) 
			{
				loadedCustomConnectivityMap.TryGetValue (lowerPartName, out availableConnectivities);
			}
		}

        return availableConnectivities;
    }

    void initModelNameToPathMap()
    {
        nameToPathMap = new Dictionary<string, string>();

        //----------------------------------
        // load default ones
        //----------------------------------

        string defaultDirectory = Path.Combine(_lDrawHomeDirectory, ConnectivityDirectoryName);
        if (_fileSystemService.DirectoryExists(defaultDirectory))
        {
            // Add expects each name only once in this folder. The update folders below use the
            // indexer, so a later folder replaces an earlier or default path with the same name.
            foreach (string item in _fileSystemService.EnumerateFiles(defaultDirectory))
            {
                // Backslashes become forward slashes before the name is taken, and the stored path
                // uses the same form. Names are not lowercased here, unlike custom ones.
                string modelName = LDrawPathLibrary.extractFileNameFromPath(item.Replace("\\", "/").Trim());
              
                nameToPathMap.Add(modelName, item.Replace("\\", "/").Trim());
            }
        }

        //----------------------------------
        // Additional parts path loading
        //----------------------------------
        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            foreach (string parentFolder in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
            {
                string dirPath = Path.Combine(parentFolder, ConnectivityDirectoryName);
                if (_fileSystemService.DirectoryExists(dirPath))
                {
                    foreach (string item in _fileSystemService.EnumerateFiles(dirPath))
					{
						{
	                        string modelName = LDrawPathLibrary.extractFileNameFromPath(item.Replace("\\", "/").Trim());

							nameToPathMap [modelName] = item.Replace ("\\", "/").Trim ();
						}
					}
				}
            }
        }

		// Custom files are added last and only for names not yet present, so default and update
		// files take precedence.
		LoadCustomConnectivity ();
    }

    public string GetFilePathForModelName(string modelName)
    {
        if (nameToPathMap == null)
        {
            initModelNameToPathMap();
        }

        string path;
        // The name is not lowercased. ".dat" becomes ".conn", and a name without that suffix gets
        // it appended: "3001" and "3001.dat" both look up "3001.conn". An unknown name gives null.
        string datName = modelName.Replace(".dat", ".conn");
        if (!datName.EndsWith(".conn"))
        {
            datName += ".conn";
        }

        nameToPathMap.TryGetValue(datName, out path);
        return path;
    }

    public bool isConnectivityForModelLoaded(string modelFileName)
    {
        // Returns true on every path, including a null name. Its effect is making sure a cache
        // entry exists, not reporting whether a file was found.
        if (modelFileName == null)
        {
            return true;
        }

		string lowerModelFileName = modelFileName.ToLower();

        // use the 'base' part name of the part.
        PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(modelFileName);
        if (partInfo != null)
        {
            // Like getConnectivityForName, this follows the whole base-item chain. Both
            // methods must reach the same key for the loaded entry to be found.
            PartInfo info = partInfo;
            while (info != null && !info.studioItemNo.Equals(info.baseStudioItemNo))
            {
                info = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(info.baseStudioItemNo);
                if (info != null)
                {
				    lowerModelFileName = info.ldrawItemNo;
                }
            }
        }

		if (lowerModelFileName.EndsWith (".dat"))
        {
			lowerModelFileName = lowerModelFileName.Replace(".dat", ".conn");
        }

		lock (syncRoot)
		{
			if (loadedConnectivityMap.ContainsKey(lowerModelFileName))
			{
				return true;
			}
		}

        if (nameToPathMap == null)
        {
            initModelNameToPathMap();
        }

        string path;
        if (nameToPathMap.TryGetValue(lowerModelFileName, out path))
        {
            // The file is read and parsed outside the lock, so two callers may parse the same file
            // at once.
            BinaryReader br = new BinaryReader(_fileSystemService.GetFileStream(path));
			ICollection<IPhysics> connectivities = Connectivity.parseConnectivities(br);
            br.Close();
            List<IConnectivity> connectivityList = new List<IConnectivity>();
            foreach (IPhysics physical in connectivities)
            {
                // Each item is cast with as, so anything that is not an IConnectivity is stored as
                // null in the list.
                connectivityList.Add(physical as IConnectivity);
            }
		
			lock (syncRoot)
			{
				// Another caller may have stored the same key after the ContainsKey check; the
				// indexer replaces that entry.
				loadedConnectivityMap[lowerModelFileName] = connectivityList;
			}
            return true;
        }
        else
        {
			lock (syncRoot)
			{
				// A null entry marks "no file", so later calls stop at the ContainsKey check
				// without searching again.
				loadedConnectivityMap[lowerModelFileName] = null;//no such mode, insert anyway
			}
            return true;//no such loaded model.
        }
    }

    public void clear()
    {
		lock (syncRoot)
		{
			loadedConnectivityMap.Clear();
		}
		loadedCustomConnectivityMap.Clear ();
    }

	public void LoadCustomConnectivity()
	{
		// Returns early if the path map is not built yet. Custom names are lowercased, dot-files
		// are skipped, and the disk is read directly rather than through the file system service.
		if (nameToPathMap == null) return;

		string customDirectory = Script.Supports.StudioPath.CustomConnectivityDirectory.Instance.Path;

		if (System.IO.Directory.Exists (customDirectory))
		{
			string fileName;

			foreach (string item in System.IO.Directory.GetFiles(customDirectory))
			{
				fileName = LDrawPathLibrary.extractFileNameFromPath(item.Replace("\\", "/").Trim ()).ToLower();

				if (!fileName.StartsWith (".") && !nameToPathMap.ContainsKey (fileName))
				{
					nameToPathMap.Add (fileName, item.Replace ("\\", "/").Trim ());
				}
			}
		}
	}
}
