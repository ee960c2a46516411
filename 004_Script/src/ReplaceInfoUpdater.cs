/*
 * Keeps a local copy of replacement data in step with a server by comparing integer version
 * numbers and, when the server is ahead, downloading and unpacking a zip archive.
 * CheckNewUpdateAsync compares the number in the local version.txt with the one fetched from
 * ServerURL. DownloadAndApplyNewUpdateAsync fetches data.zip into StudioReplaceInfoDirectory,
 * extracts it there and only then downloads the server's version.txt beside it. Because the
 * version file is replaced last, the local number advances only after extraction has finished, so
 * an interrupted update is offered again on the next check.
 */
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Script.Patcher;
using Script.Services;
using Script.Supports;
using System.IO;
using System.Threading;
using UnityEngine;

public class ReplaceInfoUpdater
{
    private readonly INetworkRepository _networkRepository;

    private const string _versionFilename = "version.txt";
    private const string _dataFilename = "data.zip";

    public ReplaceInfoUpdater(INetworkRepository networkRepository)
    {
        _networkRepository = networkRepository;
    }


    /// <summary>
    /// When TestServer2.txt exists in the app directory, its text is cut after the last '/' and
    /// ReplaceInfo/ is appended, so a content of a/b/c.txt yields a/b/ReplaceInfo/; otherwise a
    /// fixed base address is used. Callers append file names directly, so the result must end with
    /// '/'.
    /// </summary>
    private string ServerURL
    {
        get
        {
            if (File.Exists(StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + @"/TestServer2.txt"))
            {
                string s = File.ReadAllText(StudioPathBase<Script.Supports.StudioPath.AppDirectory>.Instance.Path + @"/TestServer2.txt");

                s = s.Substring(0, s.LastIndexOf('/') + 1) + @"ReplaceInfo/";

                return s;
            }
            else
            {
                return "https://updates.example/ReplaceData/";
            }
        }
    }

    /// <summary>
    /// A download failure or empty content gives -1, which CheckNewUpdateAsync treats as no update.
    /// </summary>
    private async UniTask<int> GetVersionFromServerAsync()
    {
        var url = ServerURL + _versionFilename;
        string fileContent;
        try
        {
            fileContent = await _networkRepository.GetStringFromURLAsync(url, CancellationToken.None, 3);
        }
        catch (System.Exception exc)
        {
            Debug.LogError("Failed to download ReplaceInfo Version from the server.");
            Debug.LogException(exc);
            return -1;
        }

        if (string.IsNullOrEmpty(fileContent))
        {
            return -1;
        }

        // The first line that is not a // comment and parses as an integer wins; a file with no
        // such line gives -1.
        string[] list = fileContent.Split('\n');
        foreach (var line in list)
        {
            if (line.StartsWith("//"))
            {
                continue;
            }

            if (int.TryParse(line, out var result))
            {
                return result;
            }
        }

        return -1;
    }

    /// <summary>
    /// The file name is appended to the directory string without a separator, so
    /// StudioReplaceInfoDirectory is expected to end with one. A missing file gives -1, which any
    /// non-negative server number exceeds.
    /// </summary>
    private int GetVersionFromLocal()
    {
        var filename = StudioPathInfoManager.Instance.StudioReplaceInfoDirectory + _versionFilename;

        if (!FileSystemService.Instance.FileExists(filename))
        {
            return -1;
        }

        string[] list = File.ReadAllLines(filename);
        foreach (var line in list)
        {
            if (line.StartsWith("//"))
            {
                continue;
            }

            if (int.TryParse(line, out var result))
            {
                return result;
            }
        }

        return -1;
    }

    public async UniTask<bool> CheckNewUpdateAsync()
    {
        var version_local = GetVersionFromLocal();

        var version_server = await GetVersionFromServerAsync();

        // A server value of -1 means the lookup failed. For example, local 3 with server 4 returns
        // true, while local 3 with server -1 returns false.
        if (version_server >= 0)
        {
            if (version_server > version_local)
            {
                return true;
            }
        }

        return false;
    }

    public async UniTask<bool> DownloadAndApplyNewUpdateAsync()
    {
        string updatesPath = StudioPathInfoManager.Instance.StudioReplaceInfoDirectory;
        if (!Directory.Exists(updatesPath))
        {
            Directory.CreateDirectory(updatesPath);
        }

        string zipFilePath = Path.Combine(StudioPathInfoManager.Instance.StudioReplaceInfoDirectory, _dataFilename);

        var isDownloaded = await _networkRepository.DownloadFileASync(ServerURL + _dataFilename, zipFilePath, CancellationToken.None, 3600);

        if (!isDownloaded)
        {
            return false;
        }

        ZipFile _zipFile = new ZipFile(zipFilePath);

        // The trailing separator keeps the prefix test below exact: without it, a sibling such as
        // ReplaceInfoX would match a base of ReplaceInfo.
        string baseFullPath = Path.GetFullPath(updatesPath);
        if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            baseFullPath += Path.DirectorySeparatorChar;
        }

        foreach (var item in _zipFile)
        {
            try
            {
                // Entry names such as ../x resolve outside the base directory and are skipped
                // instead of written.
                var targetPath = Path.GetFullPath(updatesPath + item.FileName);
                if (!targetPath.StartsWith(baseFullPath, System.StringComparison.Ordinal))
                {
                    Debug.LogWarning("Skipping zip entry outside the target directory: " + item.FileName);
                    continue;
                }

                var directoryName = Path.GetDirectoryName(targetPath);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                // Parent directories are created before this check, so a directory entry needs no
                // further work.
                if (item.IsDirectory)
                {
                    continue;
                }

                // The old file is removed because OpenOrCreate does not truncate, and a shorter
                // new file would otherwise keep the old file's trailing bytes.
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }

                var stream = new FileStream(targetPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                item.Extract(stream);
                stream.Close();
            }
            catch (System.Exception e)
            {
                // On the first failing entry the archive is released and false is returned.
                // data.zip stays on disk, version.txt is untouched, and entries extracted earlier
                // remain replaced.
                Debug.LogException(e);
                _zipFile.Dispose();
                return false;
            }
        }

        _zipFile.Dispose();

        // The archive is deleted only after every entry has been handled.
        File.Delete(zipFilePath);

        isDownloaded = await _networkRepository.DownloadFileASync(ServerURL + _versionFilename, Path.Combine(updatesPath, _versionFilename), CancellationToken.None, 10);
        if (!isDownloaded)
        {
            return false;
        }

        return true;
    }
}
