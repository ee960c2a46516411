/*
 * Locates user-made custom parts in two roots: a "Custom Parts" folder under the LDraw home
 * directory and the application's custom parts directory. The folder and file lists always give
 * the LDraw-home root first, then the other. Part files are listed only from each root's parts
 * folder and not its subfolders, and names beginning with a dot are skipped.
 * ReadCustomPartHeaderAsync loads one such file and fills only its header.
 */
using System.IO;
using System.Collections.Generic;
using Script.Supports;
using Cysharp.Threading.Tasks;
using StudioPath = Script.Supports.StudioPath;

public class CustomPartsManager : ICustomPartService
{
    public const string CustomPartsDirectoryInLDrawName = "Custom Parts";
    
    #region SINGLETON
    private static CustomPartsManager _instance = null;
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Created lazily under a lock, so concurrent first calls share one instance.
    /// </summary>
    public static CustomPartsManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new CustomPartsManager(StudioPathBase<StudioPath.LDrawHomeDirectory>.Instance);
                }
            }
            return _instance;
        }
    }
    #endregion SINGLETON

    private readonly string _customFolderPath;

    public CustomPartsManager(StudioPath.LDrawHomeDirectory lDrawHomeDirectory)
    {
        _customFolderPath = Path.Combine(lDrawHomeDirectory.Path, CustomPartsDirectoryInLDrawName);
    }

    /// <summary>
    /// Ten search folders, five per root, in the same order for each; the application's custom
    /// parts directory is read on every call.
    /// </summary>
    public List<string> GetCustomFolderPathList()
    {
        string customPartsDirectory = StudioPathInfoManager.Instance.CustomPartsDir;
        return new List<string>()
        {
            Path.Combine(_customFolderPath, "parts/s"),
            Path.Combine(_customFolderPath, "parts"),
            Path.Combine(_customFolderPath, "p"),
            Path.Combine(_customFolderPath, "p/48"),
            Path.Combine(_customFolderPath, "p/8"),

            Path.Combine(customPartsDirectory, "parts/s"),
            Path.Combine(customPartsDirectory, "parts"),
            Path.Combine(customPartsDirectory, "p"),
            Path.Combine(customPartsDirectory, "p/48"),
            Path.Combine(customPartsDirectory, "p/8")
       };
    }

    /// <summary>
    /// Returns bare file names; a name present in both roots appears twice.
    /// </summary>
    public List<string> GetCustomPartsNameList()
    {
        string temp = Path.Combine(_customFolderPath, "parts");
        List<string> customModels = new List<string>();
        if (Directory.Exists(temp))
        {
            string[] files = Directory.GetFiles(temp);

            foreach (string file in files)
            {
                if (!(Path.GetFileName(file).StartsWith("."))) { 
                    customModels.Add(Path.GetFileName(file));
                }
            }
        }

        temp = Path.Combine(StudioPathInfoManager.Instance.CustomPartsDir, "parts");

        if (Directory.Exists(temp))
        {
            string[] files = Directory.GetFiles(temp);

            foreach (string file in files)
            {
                string fName = Path.GetFileName(file);
                if (fName.StartsWith("."))
                    continue;

                customModels.Add(fName);
            }
        }
        return customModels;
    }

    /// <summary>
    /// Same scan as GetCustomPartsNameList, but returns full paths in the same order.
    /// </summary>
    public List<string> GetCustomPartsPathList()
    {
        string temp = Path.Combine(_customFolderPath, "parts");
        List<string> customModels = new List<string>();
        if (Directory.Exists(temp))
        {
            string[] files = Directory.GetFiles(temp);

            foreach (string file in files)
            {
                if (!(Path.GetFileName(file).StartsWith("."))) { 
                    customModels.Add(file);
                }
            }
        }
        
        temp = Path.Combine(StudioPathInfoManager.Instance.CustomPartsDir, "parts");

        if (Directory.Exists(temp))
        {
            string[] files = Directory.GetFiles(temp);

            foreach (string file in files)
            {
                if (!(Path.GetFileName(file).StartsWith("."))) { 
                    customModels.Add(file);
                }
            }
        }

        return customModels;
    }

    /// <summary>
    /// Reads the whole file, then hands all lines to initHeaderWithLines; read errors such as a
    /// missing file propagate to the awaiting caller.
    /// </summary>
    public async UniTask<LDrawModel> ReadCustomPartHeaderAsync(string filePath)
    {
        LDrawModel modeWithOnlyHeaderData = new LDrawModel();

        var allLines = await File.ReadAllLinesAsync(filePath);

        modeWithOnlyHeaderData.initHeaderWithLines(allLines);

        return modeWithOnlyHeaderData;
    }
}
