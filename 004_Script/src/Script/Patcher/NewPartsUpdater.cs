/*
 * Finds the new-parts updates on the server that are newer than the parts database in use. It
 * downloads each one as a zip, unpacks it into a folder named by its version under the updates
 * directory, and appends it to the local history file. PrepareDownloadNewUpdatesAsync builds the
 * list that DownloadNewUpdatesAsync takes. RebuildIndexAsync regenerates both part indexes of the
 * new-parts folder on a pool thread. GetOutdatedLocalUpdates finds version folders that the
 * shipped library already covers, and RemoveAllCachedUpdates deletes every version folder along
 * with the history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Supports.StudioPath;
using UnityEngine;

namespace Script.Patcher
{
    /// <summary>
    /// Brings the new-parts updates the server lists into the new-parts folder: each update is a
    /// zip unpacked into a folder named by its version, and recorded in the local history.
    /// </summary>
    public class NewPartsUpdater
    {
        /// <summary>
        /// Joined to the server root for the zips and used as a relative path for the history file,
        /// so both are read from the same server folder.
        /// </summary>
        private const string ServerFolder = "/NewParts/";

        private readonly NetworkRepository _networkRepository;
        private readonly IStudioVersionInfoService _studioVersionInfoService;
        private readonly IFileSystemService _fileSystemService;
        private readonly string _lDrawHomeDirectory;
        private readonly string _newPartsDirectory;
        private readonly string _updatesDirectory;

        public NewPartsUpdater(NetworkRepository networkRepository, IStudioVersionInfoService studioVersionInfoService,
            IFileSystemService fileSystemService, LDrawHomeDirectory lDrawHomeDirectory, NewPartsDirectory newPartsDirectory,
            NewPartsUpdatesDirectory newPartsUpdatesDirectory)
        {
            _networkRepository = networkRepository;
            _studioVersionInfoService = studioVersionInfoService;
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsDirectory = newPartsDirectory.Path;
            _updatesDirectory = newPartsUpdatesDirectory.Path;
        }

        /// <summary>
        /// The local history lives in the new-parts directory, apart from the updates directory
        /// that holds the zips and the version folders.
        /// </summary>
        private string HistoryPath => Path.Combine(_newPartsDirectory, LocalRepository.NewPartsUpdateHistoryFileName);

        /// <summary>
        /// The updates on the server newer than the parts database in use, oldest first.
        /// </summary>
        public async UniTask<List<UpdateInfo>> PrepareDownloadNewUpdatesAsync()
        {
            string text;
            try
            {
                text = await _networkRepository.GetStringFromServerAsync(ServerFolder + LocalRepository.NewPartsUpdateHistoryFileName, CancellationToken.None);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to read the new parts updates: " + e.Message);
                // A failed read is logged and treated as having no updates, so callers get the
                // same empty list as when the library is up to date.
                return new List<UpdateInfo>();
            }

            var currentVersion = _studioVersionInfoService.PartsDBVersion;
            // Lines starting with "//" are comments, and lines FromLine can't parse come back null
            // and are dropped. Example: with PartsDBVersion 120 and lines "118 a.zip", "125
            // c.zip", "121 b.zip", the result is 121 then 125.
            return text.Split('\n').Where(l => !l.StartsWith("//")).Select(UpdateInfo.FromLine)
                .Where(u => u != null && u.VersionNo > currentVersion).OrderBy(u => u.VersionNo).ToList();
        }

        /// <summary>
        /// False when any update could not be downloaded or unpacked; the others are kept.
        /// </summary>
        public async UniTask<bool> DownloadNewUpdatesAsync(List<UpdateInfo> updateInfos)
        {
            var succeeded = true;
            foreach (var info in updateInfos)
            {
                // The zip is named by its version, not by its server file name, and the finally
                // below deletes it once it has been unpacked or has failed.
                var zipPath = Path.Combine(_updatesDirectory, info.VersionNo + ".zip");
                // A failed download marks the run failed and moves on to the next update; it never
                // reaches the try, so no history line is written for it.
                if (!await _networkRepository.DownloadFileASync(_networkRepository.ServerURL + ServerFolder + info.FileName, zipPath, CancellationToken.None))
                {
                    succeeded = false;
                    continue;
                }
                try
                {
                    // Overwrite is on, so downloading the same version again replaces its files in
                    // the same folder.
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, Path.Combine(_updatesDirectory, info.VersionNo.ToString()), true);
                    Directory.CreateDirectory(_newPartsDirectory);
                    // The history line is written only after a successful unpack. The directory is
                    // created first because AppendAllLines creates the file but not its folder.
                    File.AppendAllLines(HistoryPath, new[] { info.ToLine() });
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    succeeded = false;
                }
                finally
                {
                    File.Delete(zipPath);
                }
            }
            return succeeded;
        }

        /// <summary>
        /// The update folders, not yet emptied, that the parts library shipped with the app
        /// already covers.
        /// </summary>
        public List<string> GetOutdatedLocalUpdates()
        {
            var result = new List<string>();
            // No updates directory means there are no local updates, so the list is empty.
            if (!Directory.Exists(_updatesDirectory))
                return result;
            // -1 when version.txt is missing or unreadable, so then no folder with a non-negative
            // number qualifies.
            var embeddedVersion = ReadEmbeddedPartsDBVersion();
            foreach (var folder in Directory.GetDirectories(_updatesDirectory))
            {
                // Counts only folders whose name is a whole number at or below the shipped version
                // and that still hold something. Example: with shipped version 122 and folders
                // "121", "125" and an empty "120", only "121" is returned; a folder named "tmp" is
                // skipped.
                if (int.TryParse(Path.GetFileName(folder), out var version) && version <= embeddedVersion
                    && Directory.EnumerateFileSystemEntries(folder).Any())
                    result.Add(folder);
            }
            return result;
        }

        public UniTask RebuildIndexAsync()
        {
            // Both indexes are built on a pool thread, one after the other, so the caller's thread
            // isn't held while they run.
            return UniTask.RunOnThreadPool(() =>
            {
                LDrawPathLibrary.Instance.GenerateIndexForNewPartsFolder();
                LDrawPathLibrary.Instance.GenerateIndexForNewPartsFolder_LOD1();
                return UniTask.CompletedTask;
            });
        }

        public void RemoveAllCachedUpdates()
        {
            if (Directory.Exists(_updatesDirectory))
            {
                // Only subfolders are removed; loose files directly in the updates directory stay.
                foreach (var folder in Directory.GetDirectories(_updatesDirectory))
                    Directory.Delete(folder, true);
            }
            // Deleting the history too keeps it from listing versions whose folders are gone.
            if (File.Exists(HistoryPath))
                File.Delete(HistoryPath);
        }

        private int ReadEmbeddedPartsDBVersion()
        {
            var path = Path.Combine(_lDrawHomeDirectory, "version.txt");
            // The version is the trimmed text of version.txt in the LDraw home; the result is -1
            // when the file is missing or its text is not a whole number.
            return _fileSystemService.FileExists(path) && int.TryParse(_fileSystemService.ReadAllText(path).Trim(), out var version) ? version : -1;
        }
    }
}
