/*
 * Builds lookup tables of which parts can couple with a given part, and answers queries against
 * them. The constructor reads two tab-separated files: one keyed by connector type and subtype,
 * and one of per-part include and exclude lists. For each file, a copy found through the new-parts
 * update folders replaces what was read from the application data directory. getCoupledItems walks
 * the part's connectors from the connectivity database and gathers the parts mapped to each
 * connector's paired key. It then adds the part's include list and removes its exclude list. All
 * three maps are filled only by the two load methods, which the constructor runs before the
 * instance is returned.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Script.Physics;
using Studio.Connectivity;
using Script.Services;
using Script.Supports;

public class CoupledBrickManager
{
    #region CONFIG VALUES
    /// <summary>
    /// Name of the connector mapping file, looked up in the application data directory and in the
    /// new-parts update folders.
    /// </summary>
    public const string CoupledBrickFileName = "CoupledItems.txt";
    /// <summary>
    /// Name of the per-part include/exclude file; each line is either part&lt;TAB&gt;list or
    /// mode&lt;TAB&gt;part&lt;TAB&gt;list.
    /// </summary>
    public const string AdditionalCoupledBrickFileName = "CoupledItemsAdditional.txt";
    #endregion CONFIG VALUES

    private static CoupledBrickManager _instance = null;
    /// <summary>
    /// Created on first access with the shared new-parts path list and connectivity database, and
    /// that construction loads both files.
    /// </summary>
    public static CoupledBrickManager Instacne
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CoupledBrickManager(NewPartsUpdatePathList.Instance, ConnectivityDatabaseService.Instance);
            }
            return _instance;
        }
    }

    private readonly IConnectivityDatabaseService _connectivityDatabaseService;
    private readonly FileSystemService _fileSystemService;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;


    /// <summary>
    /// Keys are lowercased type_subtype strings stored under the paired subtype; values are the
    /// part numbers listed for them.
    /// </summary>
    private Dictionary<string, List<string>> mappingMap = new Dictionary<string, List<string>>();
    /// <summary>
    /// Per-part include lists, filled in both directions so each listed part also lists the key
    /// part.
    /// </summary>
    private Dictionary<string, List<string>> additionalMappingMap = new Dictionary<string, List<string>>();
    /// <summary>
    /// Per-part exclude lists, built the same two-way way as additionalMappingMap and applied last
    /// in getCoupledItems.
    /// </summary>
    private Dictionary<string, List<string>> excludingMappingMap = new Dictionary<string, List<string>>();



    /// <summary>
    /// Both loads run here, so queries see the maps as the files stood at construction unless a
    /// load method is called again; the file service is always the shared instance and is not
    /// passed in.
    /// </summary>
    public CoupledBrickManager(INewPartsUpdatePathList newPartsUpdatePathList, IConnectivityDatabaseService connectivityDatabaseService)
    {
        _fileSystemService = FileSystemService.Instance;
        _connectivityDatabaseService = connectivityDatabaseService;
        _newPartsUpdatePathList = newPartsUpdatePathList;

        loadCoupledBrickInfo();
        loadAdditionalCoupledBrickInfo();
    }


    /// <summary>
    /// Returns null when the database has no physics loaded for the part or gives no connector
    /// list; otherwise it returns a set, so a part reached through several connectors appears once.
    /// The include and exclude lookups use ldrawItemNo as given, while those keys were lowercased
    /// on load, so only a lowercase number matches them.
    /// </summary>
    public ICollection<string> getCoupledItems(string ldrawItemNo)
    {
        List<string> tempList;
        HashSet<string> outputList = new HashSet<string>();

        //Read Connectivity Physics
        if (!_connectivityDatabaseService.IsPhysicsForModelLoaded(ldrawItemNo))
        {
            return null;
        }

        List<IConnectivity> connectivities = _connectivityDatabaseService.GetPhysicsListForModel(ldrawItemNo);

        if (connectivities == null)
        {
            return null;
        }

        foreach (var connectivity in connectivities)
        {
            //skip hoses and cylinders
            if (connectivity.ConnectivityType == ConnectivityType.Cylinder || connectivity.ConnectivityType == ConnectivityType.HydraulicUnit)
            {
                continue;
            }

            // Axle subtypes are converted by AxleReader.GetV0AxleType before the key is built; if
            // that conversion throws, the connector is logged and skipped rather than failing the
            // whole query.
            int subType = connectivity.SubType;

            try
            {
                if (connectivity.ConnectivityType == ConnectivityType.Axle)
                {
                    subType = AxleReader.GetV0AxleType(connectivity.SubType);
                }
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
                continue;
            }

            // The enum name and subtype form the key, e.g. Axle with subtype 4 gives "Axle_4",
            // which becomes "axle_4" after ToLower to match the lowercased file keys.
            string key = string.Format("{0}_{1}", connectivity.ConnectivityType, subType);

            //find mapping
            if (this.mappingMap.TryGetValue(key.ToLower(), out tempList))
            {
                foreach (string val in tempList)
                {
                    outputList.Add(val);
                }
            }
        }

        //add additional coupled bricks
        if (this.additionalMappingMap.TryGetValue(ldrawItemNo, out tempList))
        {
            foreach (string val in tempList)
            {
                outputList.Add(val);
            }
        }

        //remove excluding couple bricks
        if (this.excludingMappingMap.TryGetValue(ldrawItemNo, out tempList))
        {
            // Exclusions are applied after the includes, so a part on both lists for this item is
            // left out.
            outputList.RemoveWhere(delegate (string obj)
            {
                return tempList.Contains(obj);
            });
        }

        return outputList;
    }

    /// <summary>
    /// Reads the base mapping file; when an update folder holds its own copy, it discards the base
    /// entries and loads that copy instead. A missing base file returns before the update folders
    /// are checked, leaving the map as it was.
    /// </summary>
    public void loadCoupledBrickInfo()
    {
        string mappingFilePath = Path.Combine(StudioPathInfoManager.Instance.ApplicationDataDirectory, CoupledBrickFileName);


        // Local func for log exception
        void LogLineException(string line, string context) {
            // Reports the path relative to the Unity data folder; mappingFilePath is captured, so
            // lines from an update copy report that copy's path.
            string relativeFilePath = Path.GetRelativePath(UnityEngine.Application.dataPath, mappingFilePath);
            UnityEngine.Debug.LogException(new Exception("Error parsing " + context + " from line: " + line + "\n in file: " + relativeFilePath));
        }

        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            UnityEngine.Debug.Log("No Mapping File Exist");
            return;
        }
        this.mappingMap = new Dictionary<string, List<string>>();

        string[] allLines = _fileSystemService.ReadAllLines(mappingFilePath);

        for (int i=0; i < allLines.Length; i++) {

            // Each line is lowercased whole, so keys and part numbers are stored in lowercase;
            // lines without exactly one tab are logged and skipped.
            string[] tokens = allLines[i].ToLower().Split('\t');

            //Invalid Line
            if (tokens.Length != 2)
            {
                LogLineException(allLines[i], "token");
                continue;
            }

            string key = tokens[0];
            string[] keyTokens = key.Split('_');
            if (keyTokens.Length != 2)
            {
                LogLineException(allLines[i], "key");
                continue;
            }

            //create opposit key
            int value = int.Parse(keyTokens[1]);
            // The entry is stored under the paired subtype: even n becomes n+1 and odd n becomes
            // n-1, so a file line for "axle_4" is stored as "axle_5" and one for "axle_5" as
            // "axle_4". A connector of one subtype thus finds the parts listed for its partner
            // subtype.
            key = keyTokens[0] + "_";
            if (value % 2 == 0)
            {
                key += (value + 1);
            }
            else
            {
                key += (value - 1);
            }

            //create value list
            string[] valueTokens = tokens[1].Split(',');
            // Empty entries from a trailing or doubled comma are dropped; a later line with the
            // same paired key overwrites the earlier list.
            List<string> valueList = new List<string>();
            foreach (string val in valueTokens)
            {
                if (val != "")
                {
                    valueList.Add(val);
                }
            }

            //register
            this.mappingMap[key] = valueList;
        }

        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            List<string> newPartsSubFolders = new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());
            // Reversing the sorted folders makes the loop check the last folder in sorted order
            // first, so the first hit is the one taken.
            newPartsSubFolders.Reverse();

            if (newPartsSubFolders.Count == 0)
            {
                return;
            }

            foreach (string c in newPartsSubFolders)
            {
                mappingFilePath = Path.Combine(c, CoupledBrickFileName);
                if (_fileSystemService.FileExists(mappingFilePath))
                {
                    break;
                }
            }

            // If no folder holds the file, mappingFilePath is left at the last folder checked,
            // this check fails and the base entries stay.
            if (!_fileSystemService.FileExists(mappingFilePath))
            {
                UnityEngine.Debug.Log("No Mapping File Exist: " + mappingFilePath);
                return;
            }
            // Update entries replace the base map entirely rather than merging into it.
            this.mappingMap.Clear();

            allLines = _fileSystemService.ReadAllLines(mappingFilePath);

            for (int i = 0; i < allLines.Length; i++)
            {

                string[] tokens = allLines[i].ToLower().Split('\t');

                //Invalid Line
                if (tokens.Length != 2)
                {
                    LogLineException(allLines[i], "token");
                    continue;
                }

                string key = tokens[0];

                string[] keyTokens = key.Split('_');
                if (keyTokens.Length != 2)
                {
                    LogLineException(allLines[i], "key");
                    continue;
                }

                //create opposit key
                int value = int.Parse(keyTokens[1]);
                key = keyTokens[0] + "_";
                if (value % 2 == 0)
                {
                    key += (value + 1);
                }
                else
                {
                    key += (value - 1);
                }

                //create value list
                string[] valueTokens = tokens[1].Split(',');
                List<string> valueList = new List<string>();
                foreach (string val in valueTokens)
                {
                    if (val != "")
                    {
                        valueList.Add(val);
                    }
                }

                //register
                this.mappingMap[key] = valueList;


            }
        }
    }

    /// <summary>
    /// Reads the include/exclude file into two maps; then, as with the mapping file, an update copy
    /// replaces both maps completely. Modes other than include and exclude, and lines with fewer
    /// than two or more than three tab fields, are ignored.
    /// </summary>
    public void loadAdditionalCoupledBrickInfo()
    {
        string additionalCoupleFilePath = Path.Combine(StudioPathInfoManager.Instance.ApplicationDataDirectory, AdditionalCoupledBrickFileName);

        if (!_fileSystemService.FileExists(additionalCoupleFilePath))
        {
            UnityEngine.Debug.Log("No Mapping File Exist");
            return;
        }

        this.additionalMappingMap = new Dictionary<string, List<string>>();
        this.excludingMappingMap = new Dictionary<string, List<string>>();

        string[] lines = _fileSystemService.ReadAllLines(additionalCoupleFilePath);
        foreach (var line in lines)
        {
            string[] tokens = line.ToLower().Split('\t');
            if (tokens.Length == 2 || tokens.Length == 3)
            {
                // A two-field line has no mode field and counts as include.
                string mode = "include";
                string key = null;
                string[] value = null;

                if (tokens.Length == 2)
                {
                    key = tokens[0];
                    value = tokens[1].Split(',');
                }
                else if (tokens.Length == 3)
                {
                    mode = tokens[0];
                    key = tokens[1];
                    value = tokens[2].Split(',');
                }

                try
                {
                    if (mode.Equals("include"))
                    {
                        List<string> valueList = new List<string>();
                        foreach (string val in value)
                        {
                            if (val != "")
                            {
                                valueList.Add(val);
                            }
                            // Each listed part also gets the key part added to its own list, so
                            // "a<TAB>b,c" yields a→[b,c], b→[a] and c→[a].
                            if (additionalMappingMap.ContainsKey(val))
                            {
                                if (!additionalMappingMap[val].Contains(key))
                                {
                                    additionalMappingMap[val].Add(key);
                                }
                            }
                            else
                            {
                                List<string> list = new List<string>();
                                list.Add(key);

                                additionalMappingMap.Add(val, list);
                            }
                        }
                        // A key that an earlier line already listed as a value keeps its list,
                        // and this line's parts are added to it.
                        if (!additionalMappingMap.TryAdd(key, valueList))
                        {
                            additionalMappingMap[key].AddRange(valueList.FindAll(item => !additionalMappingMap[key].Contains(item)));
                        }
                    }
                    else if (mode.Equals("exclude"))
                    {
                        List<string> valueList = new List<string>();
                        foreach (string val in value)
                        {
                            if (val != "")
                            {
                                valueList.Add(val);
                            }
                            // Same two-way registration as the include branch, but into the
                            // exclude map.
                            if (excludingMappingMap.ContainsKey(val))
                            {
                                if (!excludingMappingMap[val].Contains(key))
                                {
                                    excludingMappingMap[val].Add(key);
                                }
                            }
                            else
                            {
                                List<string> list = new List<string>();
                                list.Add(key);

                                excludingMappingMap.Add(val, list);
                            }
                        }
                        if (!excludingMappingMap.TryAdd(key, valueList))
                        {
                            excludingMappingMap[key].AddRange(valueList.FindAll(item => !excludingMappingMap[key].Contains(item)));
                        }
                    }

                }
                catch (Exception exc)
                {
                    // A failure on one line is logged, and the remaining lines are still read.
                    UnityEngine.Debug.LogException(exc);
                }
            }
        }

        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        { List<string> newPartsSubFolders = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();

            // With no subfolders the method returns here, so even a copy in the palette directory
            // is not read.
            if (newPartsSubFolders.Count == 0)
            {
                return;
            }

            // Starts from the copy in the new-parts palette directory; the loop then overwrites it
            // with each sorted folder that has the file, so the last such folder wins and the
            // palette copy is used only when none has it.
            additionalCoupleFilePath = Path.Combine(StudioPathInfoManager.Instance.NewPartsPaletteDirectory, AdditionalCoupledBrickFileName);
            foreach (string c in newPartsSubFolders)
            {
                string file = Path.Combine(c, AdditionalCoupledBrickFileName);
                if (_fileSystemService.FileExists(file))
                {
                    additionalCoupleFilePath = file;
                }
            }

            if (!_fileSystemService.FileExists(additionalCoupleFilePath))
            {
                return;
            }


            // Both maps are cleared together, so an update copy with only include lines also drops
            // the base exclusions.
            this.additionalMappingMap.Clear();
            this.excludingMappingMap.Clear();

            lines = _fileSystemService.ReadAllLines(additionalCoupleFilePath);
            foreach (var line in lines)
            {
                string[] tokens = line.ToLower().Split('\t');
                if (tokens.Length == 2 || tokens.Length == 3)
                {
                    string mode = "include";
                    string key = null;
                    string[] value = null;

                    if (tokens.Length == 2)
                    {
                        key = tokens[0];
                        value = tokens[1].Split(',');
                    }
                    else if (tokens.Length == 3)
                    {
                        mode = tokens[0];
                        key = tokens[1];
                        value = tokens[2].Split(',');
                    }

                    // Unlike the base pass, errors on a line here are discarded without logging.
                    try
                    {
                        if (mode.Equals("include"))
                        {
                            List<string> valueList = new List<string>();
                            foreach (string val in value)
                            {
                                if (val != "")
                                {
                                    valueList.Add(val);
                                }
                                if (additionalMappingMap.ContainsKey(val))
                                {
                                    if (!additionalMappingMap[val].Contains(key))
                                    {
                                        additionalMappingMap[val].Add(key);
                                    }
                                }
                                else
                                {
                                    List<string> list = new List<string>();
                                    list.Add(key);

                                    additionalMappingMap.Add(val, list);
                                }
                            }
                            if (!additionalMappingMap.TryAdd(key, valueList))
                            {
                                additionalMappingMap[key].AddRange(valueList.FindAll(item => !additionalMappingMap[key].Contains(item)));
                            }
                        }
                        else if (mode.Equals("exclude"))
                        {
                            List<string> valueList = new List<string>();
                            foreach (string val in value)
                            {
                                if (val != "")
                                {
                                    valueList.Add(val);
                                }
                                if (excludingMappingMap.ContainsKey(val))
                                {
                                    if (!excludingMappingMap[val].Contains(key))
                                    {
                                        excludingMappingMap[val].Add(key);
                                    }
                                }
                                else
                                {
                                    List<string> list = new List<string>();
                                    list.Add(key);

                                    excludingMappingMap.Add(val, list);
                                }
                            }
                            if (!excludingMappingMap.TryAdd(key, valueList))
                            {
                                excludingMappingMap[key].AddRange(valueList.FindAll(item => !excludingMappingMap[key].Contains(item)));
                            }
                        }
                    }
                    catch
                    {
                    }
                }

            }
        }
    }
}
