/*
 * Resolves the application's folder layout from paths injected by the Zenject container and
 * exposes it through a static Instance that the constructor sets and Dispose clears. Most
 * directory properties build their path on first read, normalize it with Path.GetFullPath and
 * cache it, so the result depends on the platform and injected values at that moment. Static
 * helpers test write access by actually opening files with File.OpenWrite and deleting only files
 * they created. They report results through two enums and pick non-colliding file names by
 * appending _2, _3 and so on.
 */
using System.Collections.Generic;
using System;
using System.IO;

using UnityEngine;
using Zenject;
using Script.Supports.StudioPath;
using Script.Render;

public class StudioPathInfoManager : IValidatable, IDisposable
{
  // Install Directory
  #region Fields
  private const string k_InjectedPathError = "Path Asset has not been configured in the project: ";
  private string _appFolderPath;
  private string _colladaMeshDir;
  private string _currentDirectoryPath;
  private readonly string _povRayRenderTempDataPath;
  private string _defaultAppTestFolderPath;
  private string _defaultAutoSaveModelDir;
  private string _defaultBucketFolderDir;
  private string _defaultCachedAppDataDirectory;
  private string _defaultCustomColorDirectory;
  private string _defaultDocumentDirectory;
  private string _defaultHomeDirectory;
  private string _defaultInstructionCustomLayoutDir;
  private string _defaultManualDir;
  private string _applicationDataDirectory;
  private string _defaultPhotoRealisticRendererCachedDataDir;
  private string _defaultPhotoRealisticRendererHomeDir;
  private string _defaultPovrayCachedDataDir;
  private string _defaultPovrayHomeDir;
  private string _defaultRenderPresetsDataDir;
  private string _defaultRenderQueueCachedDataDir;
  private string _defaultReplaceInfoDirectory;
  private string _defaultSketchfabCachedDataDir;
  private string _defaultSubmodelPaletteModelDataDirectory;
  private string _newPartsDir;
  #endregion

  #region Properties

  public static StudioPathInfoManager Instance { get; private set; }

  /// <summary>
  /// 单元测试用的文件夹
  /// </summary>
  public string AppTestFolderPath
  {
    get
    {
      if (_defaultAppTestFolderPath == null)
      {
        _defaultAppTestFolderPath = _currentDirectoryPath;
        // A Windows player swaps the current directory for the folder two levels above
        // StreamingAssets, and only the editors append DataForTest/, so a player points at that
        // folder itself.
        if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
        {
          _defaultAppTestFolderPath = Application.streamingAssetsPath + "/../../";
        }

        if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor)
        {
          _defaultAppTestFolderPath = _defaultAppTestFolderPath + "DataForTest/";
        }
        else if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
        {
          _defaultAppTestFolderPath = _defaultAppTestFolderPath + "DataForTest/";
        }
        _defaultAppTestFolderPath = Path.GetFullPath(_defaultAppTestFolderPath);
      }
      return _defaultAppTestFolderPath;
    }
  }

  /// <summary>
  /// 返回不包括用户名字的目录
  /// </summary>
  public string DefaultUserHomeDirectory
  {
    get
    {
      if (_defaultHomeDirectory == null)
      {
        // Windows and IPad
        _defaultHomeDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/";
        _defaultHomeDirectory = Path.GetFullPath(_defaultHomeDirectory);
      }
      return _defaultHomeDirectory;
    }
  }
  /// <summary>
  /// 返回文档所在的目录
  /// </summary>
  public string DefaultUserDocumentDirectory
  {
    get
    {
      if (_defaultDocumentDirectory == null)
      {
        // Windows and IPad
        _defaultDocumentDirectory = DefaultUserHomeDirectory;
        _defaultDocumentDirectory = Path.GetFullPath(_defaultDocumentDirectory);

        // On Mac the Personal folder is treated as the home folder, so its Documents subfolder is
        // preferred when it exists; otherwise the home path is kept.
        if (BelleMex.IsMac)
        {
          var macDocumentPath = Path.Combine(_defaultDocumentDirectory, "Documents");
          if (Directory.Exists(macDocumentPath)) 
          {
            _defaultDocumentDirectory = macDocumentPath;
          }
        }
      }
      return _defaultDocumentDirectory;
    }
  }

  /// <summary>
  /// Cached Data Dir
  /// </summary>
  private string CachedAppDataDirectory { get; }

  /// <summary>
  /// Cached Data Backup Dir
  /// </summary>
  public string CachedAppDataBackupDirectory { get { return Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Stud.io Backup/"); } }

  /// <summary>
  /// Replace Info Dir
  /// </summary>
  public string StudioReplaceInfoDirectory
  {
    get
    {
      if (_defaultReplaceInfoDirectory == null)
      {
        // Built from LocalApplicationData directly rather than from the injected cached-data path.
        _defaultReplaceInfoDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Stud.io/ReplaceInfo/";
        _defaultReplaceInfoDirectory = Path.GetFullPath(_defaultReplaceInfoDirectory);
      }
      return _defaultReplaceInfoDirectory;
    }
  }

  /// <summary>
  /// Submodel Palette Model Data Dir
  /// </summary>
  public string DefaultSubmodelPaletteModelDataDirectory
  {
    get
    {
      if (_defaultSubmodelPaletteModelDataDirectory == null)
      {
        _defaultSubmodelPaletteModelDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Stud.io/Buckets/Folders/SubModels/";
        _defaultSubmodelPaletteModelDataDirectory = Path.GetFullPath(_defaultSubmodelPaletteModelDataDirectory);
      }
      return _defaultSubmodelPaletteModelDataDirectory;
    }
  }

  /// <summary>
  /// New Stud.io Parts Dir
  /// </summary>
  public string NewPartsPaletteDirectory
  {
    get
    {
      if (_newPartsDir == null)
      {
        // Resolves to the same path as ApplicationDataDirectory, cached in a separate field.
        _newPartsDir = _appFolderPath + "/data/";
        _newPartsDir = Path.GetFullPath(_newPartsDir);
      }
      return _newPartsDir;
    }
  }

  /// <summary>
  /// Photorealistic Renderer Cached Data Dir
  /// </summary>
  public string PhotoRealisticRendererCachedDataDirectory
  {
    get
    {
      if (_defaultPhotoRealisticRendererCachedDataDir == null)
      {
        // Mac uses the injected POV-Ray temp path; other platforms use a Studio folder under the
        // ALLUSERSPROFILE environment variable.
        if (BelleMex.IsMac)
        {
          _defaultPhotoRealisticRendererCachedDataDir = _povRayRenderTempDataPath;
        }
        else
        {
          _defaultPhotoRealisticRendererCachedDataDir = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Studio\\");
        }
        _defaultPhotoRealisticRendererCachedDataDir = Path.GetFullPath(_defaultPhotoRealisticRendererCachedDataDir);
      }
      return _defaultPhotoRealisticRendererCachedDataDir;
    }
  }
  /// <summary>
  /// Auto Save Model Dir
  /// </summary>
  public string AutoSaveModelDirectory
  {
    get
    {
      if (_defaultAutoSaveModelDir == null)
      {
        // Both parts come from the constructor and a slash-terminated constant, so GetFullPath
        // keeps the trailing separator.
        _defaultAutoSaveModelDir = Path.Combine(CachedAppDataDirectory, AutoSavedModelsRelativePath);
        _defaultAutoSaveModelDir = Path.GetFullPath(_defaultAutoSaveModelDir);
      }
      return _defaultAutoSaveModelDir;
    }
  }
  /// <summary>
  /// Bucket Folder Dir
  /// </summary>
  public string BucketFolderDirectory
  {
    get
    {
      if (_defaultBucketFolderDir == null)
      {
        _defaultBucketFolderDir = Path.Combine(CachedAppDataDirectory, BucketRelativePath);
        _defaultBucketFolderDir = Path.Combine(CachedAppDataDirectory, BucketRelativePath);
        _defaultBucketFolderDir = Path.GetFullPath(_defaultBucketFolderDir);
      }
      return _defaultBucketFolderDir;
    }
  }
  /// <summary>
  /// Application Data Dir
  /// </summary>
  public string ApplicationDataDirectory
  {
    get
    {
      if (_applicationDataDirectory == null)
      {
        // Relative to the injected app folder, so its value follows whatever path the container
        // supplied.
        _applicationDataDirectory = _appFolderPath + "/data/";
        _applicationDataDirectory = Path.GetFullPath(_applicationDataDirectory);
      }
      return _applicationDataDirectory;
    }
  }
  /// <summary>
  /// Manual Dir
  /// </summary>
  public string ManualDirectory
  {
    get
    {
      if (_defaultManualDir == null)
      {
        _defaultManualDir = _appFolderPath + "/Manual/";
        _defaultManualDir = Path.GetFullPath(_defaultManualDir);
      }
      return _defaultManualDir;
    }
  }

  public const string BucketRelativePath = "Buckets/"; 
  public const string AutoSavedModelsRelativePath = "AutoSavedModels/"; 
  public const string CustomPartsRelativePath = "CustomParts/"; 
  public string CustomPartsDir { get; }
  #endregion


  public StudioPathInfoManager(
      Script.Supports.StudioPath.AppDirectory appDirectoryPath, 
      CurrentDirectory currentDirectoryPath, 
      CachedApplicationDataDirectory cachedApplicationDataDirectory,
      CustomPartsDirectory customPartsDirectoryPath,
      IPovRayApplicationPaths povRayApplicationPaths)
  {
    // The constructor only copies values; Validate checks the current directory afterwards.
    // Because Instance is assigned here, static callers see the most recently constructed manager.
    _currentDirectoryPath = currentDirectoryPath.Path;
    _appFolderPath = appDirectoryPath.Path;
    _povRayRenderTempDataPath = povRayApplicationPaths.TempRenderDataPath;
    CachedAppDataDirectory = cachedApplicationDataDirectory.Path;
    CustomPartsDir = customPartsDirectoryPath.Path;

    Instance = this;

  }

  /// <summary>
  /// Result of TestFileOverwrite; Unknown is not produced there.
  /// </summary>
  public enum FileOverwriteReturnT
  {
    Success, 
    TargetDirNotExist, 
    TargetDirPermission, 
    Unknown
  }

  /// <summary>
  /// File異動に関する権限チェック
  /// 説明：
  /// New / Saveに呼び出される一時チェック用の関数
  /// </summary>
  /// <param name="newFilePath"></param>
  /// <returns></returns>
  public static FileOverwriteReturnT TestFileOverwrite(string newFilePath)
  {
    // A missing directory is reported before any file is touched.
    string newDir = Path.GetDirectoryName(newFilePath);

    if (!Directory.Exists(newDir))
    {
      return FileOverwriteReturnT.TargetDirNotExist;
    }

    try
    {

      bool isExistFile = File.Exists(newFilePath);
      try
      {
        // OpenWrite opens or creates without truncating, so an existing file keeps its content,
        // and a file this call created is deleted again.
        using (FileStream fs = File.OpenWrite(newFilePath)) { }
        if ((!isExistFile) && File.Exists(newFilePath))
        {
          File.Delete(newFilePath);
        }
      }
      catch(Exception e)
      {
          if ((!isExistFile) && File.Exists(newFilePath))
          {
            File.Delete(newFilePath);
          }
          // After cleanup the exception is rethrown; only UnauthorizedAccessException becomes a
          // result, and other exceptions reach the caller.
          throw e;
      }
    }
    catch(UnauthorizedAccessException)
    {
      return FileOverwriteReturnT.TargetDirPermission;
    }

    return FileOverwriteReturnT.Success;
  }


  /// <summary>
  /// Temporary名付きファイル名を生成する
  /// </summary>
  /// <param name="directory"></param>
  /// <param name="extension"></param>
  /// <returns></returns>
  public static string GetTempFilePath(string directory, string extension)
  {
    // UTC timestamp to the second, so two calls in the same second share a base name and differ
    // only if the first file already exists when the second checks.
    string filename = System.DateTime.UtcNow.ToString("yyMMdd_HHmmss");
    return GetNewFilePathWithDupCheck(directory, filename, extension);
  }
  /// <summary>
  /// ファイル名がぶつからないように作る
  /// </summary>
  /// <param name="dir"></param>
  /// <param name="filename"></param>
  /// <param name="extension"></param>
  public static string GetNewFilePathWithDupCheck(string dir, string filename, string extension)
  {
    var savePath = Path.Combine(dir, filename + extension);
    // Suffixes start at 2: with a.io and a_2.io present, a_3.io is returned. Names are only
    // checked, not reserved.
    int num = 2;
    while (File.Exists(savePath))
    {
      savePath = Path.Combine(dir, filename + "_" + num + extension);
      ++num;
    }
    return savePath;
  }

  /// <summary>
  /// Check DupCheck Func
  /// </summary>
  /// <param name="str"></param>
  /// <returns></returns>
  public delegate bool StringDupCheckDelegator(string str);

  /// <summary>
  /// ファイル名がぶつからないように作る
  /// </summary>
  /// <param name="imagePath"></param>
  public static string GetNewFilePathWithDupCheck(string imagePath, StringDupCheckDelegator func)
  {
    string directoryName = Path.GetDirectoryName(imagePath);
    string nameWithoutExtension = Path.GetFileNameWithoutExtension(imagePath);
    string extension = Path.GetExtension(imagePath);
    string path = imagePath;
    int num = 2;
    // func must return true for a usable path; while it reports a clash the loop tries img.png,
    // then img_2.png, img_3.png.
    while (!func(path) /* かぶいたら */)
    {
      path = Path.Combine(directoryName, nameWithoutExtension + "_" + num + extension);
      ++num;
    }
    return path;
  }

  public enum FileWriteError
  {
      /// <summary>
      /// 書ける
      /// </summary>
      None, 
      /// <summary>
      /// 派別名が存在し書き込める権限がない
      /// </summary>
      TargetDirNoPermission, 
      /// <summary>
      /// ファイルが重複した
      /// </summary>
      TargetFileExist, 
      /// <summary>
      /// ファイルが重複したが上書きする権限がない
      /// </summary>
      TargetFileNoPermission,
      /// <summary>
      /// file name invalid chars
      /// </summary>
      TargetFileNameInvalid, 
      /// <summary>
      /// パスバグ
      /// </summary>
      Unknown
  }

  /// <summary>
  /// 書けるか返す関数
  /// </summary>
  /// <param name="newFilePath"></param>
  public static FileWriteError CheckFileCreation(string newFilePath, bool allowOverwrite = false)
  {
    try
    {
      // An existing file is either refused or, with allowOverwrite, checked for write access
      // directly.
      if (File.Exists(newFilePath))
      {
          if (allowOverwrite)
          {
              if (!HasWriteAccessToFile(newFilePath))
              {
                  return FileWriteError.TargetFileNoPermission;
              }
          }
          else
          {
              return FileWriteError.TargetFileExist;
          }
      }
      else
      {
          // For a new file, walks up to the nearest existing ancestor before checking access. With
          // only /a present, /a/b/c/new.txt tries /a/b/c/, /a/b/, then /a/, and writing is tested
          // there.
          string dir = Path.GetDirectoryName(newFilePath);
          string currentDir = dir + Path.DirectorySeparatorChar;
          while (!String.IsNullOrEmpty(currentDir) && !Directory.Exists(currentDir))
          {
              int idxSeparatorEnd = currentDir.TrimEnd(Path.DirectorySeparatorChar).LastIndexOf(Path.DirectorySeparatorChar) + 1;
              // Stops if removing the last component would make no progress.
              if (idxSeparatorEnd >= currentDir.Length)
              {
                  break;
              }
              currentDir = currentDir.Remove(idxSeparatorEnd);
          }
          if (!HasWriteAccessToFolder(currentDir))
          {
              return FileWriteError.TargetDirNoPermission;
          }

          // The name check runs only for new files, after the permission check.
          if (Path.GetFileName(newFilePath).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
          {
              return FileWriteError.TargetFileNameInvalid;
          }

      }
    }
    catch
    {
      // Any exception from path handling or the probes becomes Unknown.
      return FileWriteError.Unknown;
    }

    return FileWriteError.None;
  }
  /// <summary>
  /// Check folder permission to write file
  /// </summary>
  /// <param name="folderPath"></param>
  /// <returns></returns>
  public static bool HasWriteAccessToFolder(string folderPath)
  {
    // Tests the folder by creating a uniquely named temp file there and deleting it; only
    // UnauthorizedAccessException gives false, and other failures propagate.
    string tempPath = GetTempFilePath(folderPath, ".txt");
    try
    {
      try
      {
        using (FileStream fs = File.OpenWrite(tempPath)) { }
        if (File.Exists(tempPath))
        {
          File.Delete(tempPath);
        }
      }
        catch (Exception e)
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
            throw e;
        }
    }
    catch (UnauthorizedAccessException)
    {
      return false;
    }
    return true;
  }
  /// <summary>
  /// Path.GetFullPath([FilePath])不带后缀，或者已有同名文件夹时会误判为已有权限
  /// </summary>
  /// <param name="filePath"></param>
  /// <returns></returns>
  public static bool HasWriteAccessToFile(string filePath)
  {
    string tempPath = filePath;
    try
    {
      bool isExistFile = File.Exists(tempPath);
      try
      {
        // Opens without truncating, and the file is deleted only when this call created it.
        using (FileStream fs = File.OpenWrite(tempPath)) { }
        if (!isExistFile && File.Exists(tempPath))
        {
          File.Delete(tempPath);
        }
      }
      catch (Exception e)
      {
        if (!isExistFile && File.Exists(tempPath))
        {
          File.Delete(tempPath);
        }
        throw e;
      }
    }
    catch (UnauthorizedAccessException)
    {
      return false;
    }
    return true;
  }

    public void Validate()
    {
        // Check only current dir path because others depend on it
        if (_currentDirectoryPath == null)
        {
            // As an IValidatable this runs during container validation, so a missing current
            // directory fails it here.
            throw new ZenjectException(k_InjectedPathError + "Current Directory Path");
        }

    }

    public void Dispose()
    {
        // Clears the static handle so that static callers see null once the container disposes the
        // manager.
        Instance = null;
    }
}
