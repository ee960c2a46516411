/*
 * Runs the startup sequence before the build scene loads. It asks for analytics consent on first
 * run and shows server notices. Outside the editor it then applies a downloaded patcher zip and
 * checks the server for newer versions, and after that fetches replace info, parts and contest
 * palette updates. Each stage after consent is wrapped, so an exception is logged and the next
 * stage still runs. StartStudioAsync then clears outdated parts data, loads brick meta info,
 * initializes the physics databases and loads scene 1, while all stages share one ProgressBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Script;
using Script.Patcher;
using Script.Physics;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.Supports;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Controllers;
using Studio.Supports.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class UnityConfiguration : MonoBehaviour
{
    private BLBrickMetaInfoManager           _brickMetaInfoManager;
    private IUnityAnalyticsConsentController.Factory _consentControllerFactory;
    private ICriticalNotificationService     _criticalNotificationService;
    private ICriticalNotificationController.Factory _criticalNotificationControllerFactory;
    private ContestPaletteUpdater            _contestPaletteUpdater;
    /// <summary>
    /// Install directory. Patch entry names are appended to it by plain string concatenation, so it
    /// needs a trailing separator to form proper paths.
    /// </summary>
    private string _currentDirectoryPath;

    private string                           _patcherUpdateZipFilePath;
    private INetworkRepository               _networkRepository;
    private NewPartsUpdater                  _newPartsUpdater;
    private PartIdInfoManager                _partIdInfoManager;
    private List<IPhysicsDatabaseService>    _physicsDatabaseServices;
    private Preferences                      _preferences;
    private ReplaceInfoUpdater _replaceInfoUpdater;
    private SignalBus                        _signalBus;
    private Script.PriviNex.Analytics.IStudioAnalyticsService               _studioAnalyticsService;
    private IStudioVersionInfoService        _studioVersionInfoService;
    private Script.Preference.IUnityAnalyticsPreferences _unityAnalyticsPreferences;
    private IStudioPartRevisionInfoService _studioPartRevisionInfoService;

    /// <summary>
    /// A zip entry with this name holds a list of files to delete before the other entries are
    /// extracted; the entry itself is never written to disk.
    /// </summary>
    public const string DeletionFileName = "delete.txt";
    /// <summary>
    /// Zip entries whose comment equals this text are skipped during extraction.
    /// </summary>
    public const string DeletionCommentString = "Deleted";

    /// <summary>
    /// Filled by Zenject method injection. The CurrentDirectory and PatcherUpdateZipFile wrappers
    /// are reduced to their path strings, and the file system service is accepted but not kept.
    /// </summary>
    [Inject]
    public void Init(
        Preferences preferences,
        ContestPaletteUpdater contestPaletteUpdater,
        Script.PriviNex.Analytics.IStudioAnalyticsService studioAnalyticsService,
        IStudioVersionInfoService studioVersionInfoService,
        CurrentDirectory currentDirectoryPath,
        IFileSystemService fileSystemService,
        SignalBus signalBus,
        NewPartsUpdater newPartsUpdater,
        IUnityAnalyticsConsentController.Factory consentControllerFactory,
        BLBrickMetaInfoManager        brickMetaInfoManager,
        Script.Preference.IUnityAnalyticsPreferences unityAnalyticsPreferences,
        List<IPhysicsDatabaseService> physicsDatabaseServices,
        INetworkRepository networkRepository,
        ReplaceInfoUpdater replaceInfoUpdater,
        PartIdInfoManager partIdInfoManager,
        PatcherUpdateZipFile patcherUpdateZipFile,
        IStudioPartRevisionInfoService studioPartRevisionInfoService,
        ICriticalNotificationService criticalNotificationService,
        ICriticalNotificationController.Factory criticalNotificationControllerFactory)
    {
        this._preferences                   = preferences;
        this._contestPaletteUpdater         = contestPaletteUpdater;
        this._studioAnalyticsService        = studioAnalyticsService;
        this._studioVersionInfoService      = studioVersionInfoService;
        this._currentDirectoryPath          = currentDirectoryPath.Path;

        this._signalBus                     = signalBus;

        this._newPartsUpdater               = newPartsUpdater;
        this._consentControllerFactory      = consentControllerFactory;
        this._unityAnalyticsPreferences     = unityAnalyticsPreferences;
        this._brickMetaInfoManager          = brickMetaInfoManager;
        this._physicsDatabaseServices       = physicsDatabaseServices;

        this._networkRepository             = networkRepository;
        this._replaceInfoUpdater            = replaceInfoUpdater;


        this._partIdInfoManager             = partIdInfoManager;
        this._patcherUpdateZipFilePath      = patcherUpdateZipFile.Path;
        _studioPartRevisionInfoService = studioPartRevisionInfoService;
        _criticalNotificationService = criticalNotificationService;
        _criticalNotificationControllerFactory = criticalNotificationControllerFactory;
    }

    void Awake() {
        // Sets the target frame rate from whether the window has focus at startup.
        this._preferences.ConfigureTargetFrameRate(Application.isFocused);
    }
    
    void Start() {
        // Fire-and-forget: Start returns at once while the startup chain runs over later frames.
        this.CheckAnalyticsConsentThenStartStudioAsync().Forget();
    }
    
    private async UniTask CheckAnalyticsConsentThenStartStudioAsync()
    {
        // The consent dialog appears only until it has been shown once, and the sequence waits for
        // it to close so later popups do not appear on top of it.
        if (!_unityAnalyticsPreferences.HasDisplayedOptInDialog.Value)
        {
            var controller               = _consentControllerFactory.Create();
            await controller.WaitUntilClosed();
        }

        try {
            await this.ShowCriticalNotificationsAsync();
        }
        catch (Exception e) {
            Debug.LogException(e);
        }

        // Patching is skipped in the Windows and macOS editors. Every player build first applies a
        // pending patch zip and then asks the server about newer versions.
        switch (Application.platform) {
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXEditor:
                break;
            default:
                this.ApplyPatcherUpdateIfExist();

                try {
                    await this.CheckNewPatchesAsync();
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
                break;
        }

        try {
            await this.CheckDataUpdatesAsync();    
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
        
        // Not awaited, and reached whatever happened in the earlier stages.
        this.StartStudioAsync().Forget();
    }


    
    /// <returns>return false when the file cannot be opened for writing</returns>
    private bool HasWritePermissionOnFile(string path) {
        try {
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite)) {
                // we want having a permission.
            }
        } catch (Exception e) {
            Debug.LogException(e);
            return false;
        }
        return true;
    }

    private void ApplyPatcherUpdateIfExist() {
        Debug.Log("ApplyPatcherUpdateIfExist");

        // Only a ZipException leads to another try, after 100 ms, up to 30 attempts. Success, a
        // missing zip, a failed permission check or any other exception leave the loop after one
        // pass.
        for(int attempts = 0;attempts < 30;attempts++){
            try {
                if (File.Exists(this._patcherUpdateZipFilePath)){

                    var destinationPath = this._currentDirectoryPath;

                    var zip = new ZipFile(this._patcherUpdateZipFilePath);

                    var hasWritePermission = true;
                    // check permission
                    foreach (ZipEntry ze in zip) {
                        var file = destinationPath + ze.FileName;
                        if (!IsInsideFolder(destinationPath, file)) {
                            continue;
                        }
                        if (File.Exists(file) && !HasWritePermissionOnFile(file)) {
                            hasWritePermission = false;
                            break;
                        }
                    }

                    // The zip is left in place, so the same patch is tried again at the next
                    // launch.
                    if (!hasWritePermission) {
                        zip.Dispose();
                        break; // exit topmost loop
                    }

                    // Deletions run before any entry is extracted.
                    if (zip.ContainsEntry(DeletionFileName)) {
                        var deleteEntry = zip[DeletionFileName];

                        this.HandleFileDeletionForPatcher(deleteEntry);
                    }

                    foreach (ZipEntry ze in zip) {
                        if (ze.Comment == DeletionCommentString) {
                            continue;
                        }

                        if (!IsInsideFolder(destinationPath, destinationPath + ze.FileName)) {
                            Debug.LogWarning("Skipping patch entry outside of install directory: " + ze.FileName);
                            continue;
                        }

                        // Parent folders are created for every entry, including directory entries
                        // and the deletion list, before those two kinds are skipped.
                        var folderPath = Path.GetDirectoryName(destinationPath + ze.FileName);
                        if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
                        if (ze.IsDirectory || ze.FileName == DeletionFileName) {
                            continue;
                        }

                        // FileMode.OpenOrCreate does not truncate, so the old file is deleted
                        // first; otherwise a shorter new file would keep the old file's trailing
                        // bytes.
                        if (File.Exists(destinationPath + ze.FileName)) File.Delete(destinationPath + ze.FileName);
                        var stream = new FileStream(destinationPath + ze.FileName, FileMode.OpenOrCreate);
                        ze.Extract(stream);
                        stream.Close();
                    }

                    zip.Dispose();

                    // Blocks the main thread for one second before the zip is deleted.
                    Thread.Sleep(1000);

                    // Removing the zip stops the patch from being applied again on the next
                    // launch.
                    File.Delete(this._patcherUpdateZipFilePath);

                    StudioLauncherLib.changePermissionOfExecutable();

                }
            }
            catch (ZipException e){
                Debug.LogException(e);
                Thread.Sleep(100);
                continue;
            }
            catch (Exception e){
                Debug.LogException(e);
            }
            break;
        }
        // Runs on every path, whether or not a patch was found or applied.
        GameWorld.SwitchToThisWindow();
    }

    /// <summary>
    /// This is patcher specific deletion process.
    ///
    /// Since patcher does not expect itself will be deleted later by patch ZIP.
    /// This caused when such ZIP exists, patcher process will terminated before
    /// applying patch ZIP.
    /// </summary> 
    private void HandleFileDeletionForPatcher(ZipEntry entry) {
        // The list is read as UTF-8 text and split on both '\n' and '\r', so CRLF line endings
        // leave empty items, which the next step removes. For example, "a.dll\r\nb.dll" gives
        // "a.dll", "", "b.dll" and then "a.dll", "b.dll". Names are not trimmed beyond that test
        // and are used as given, so relative names resolve against the process's current directory
        // rather than being joined to the install path.
        var stream = new MemoryStream();
        entry.Extract(stream);
        var fileListToDelete = new List<string>();
        fileListToDelete.AddRange(Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { '\n', '\r' }));
        fileListToDelete.RemoveAll(delegate(string s) { return string.IsNullOrEmpty(s.Trim()); });
        foreach (var s in fileListToDelete) {
            if (!IsInsideFolder(this._currentDirectoryPath, s)) {
                Debug.LogWarning("Skipping deletion outside of install directory: " + s);
                continue;
            }
            if (File.Exists(s)) {
                File.Delete(s);
            }
        }
    }

    /// <summary>
    /// Both paths are made absolute, which resolves '..' segments, and the base gets exactly one
    /// trailing separator so that C:\App2\x does not count as inside C:\App. An empty base means
    /// the current directory. The prefix test ignores case, the base folder itself does not count
    /// as inside, and an exception from an invalid path yields false, so the entry is skipped.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path) {
        try {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                               .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                           + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        } catch (Exception e) {
            Debug.LogException(e);
            return false;
        }
    }

    private async UniTask CheckNewPatchesAsync()
    {
        // When offline, the launch report, the version check and the update prompts are all
        // skipped.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            // no internet connection available
            return;
        }

        await UniTask.Yield();

        try {
            Debug.Log("CheckNewPatches");

            var localVersion    = this._studioVersionInfoService.ClientVersionInfo;
            Debug.Log(string.Format("Local Stud.io Version: {0}", localVersion?.version));

            // The launch is reported only while IsReportLaunch is false, and the flag is set
            // before reporting. A missing local version is reported as "null".
            if (!this._studioAnalyticsService.IsReportLaunch) {
                this._studioAnalyticsService.IsReportLaunch = true;
                string versionText                               = localVersion?.version.ToString().Trim() ?? "null";
                string text                                      =
                    string.Format("Start: {0}, CategoryType: {1}, PaletteName: {2}", versionText, this._preferences.BelleMexConfig.BuildingPaletteMode, this._preferences.BelleMexConfig.DefaultPalette);
                this._studioAnalyticsService.ReportLaunch(text);
            }

            StudioLauncherLib.RegisterStudioLauncherOnOSX();

            // A skipupdate launcher argument ends the check after the launch report and the macOS
            // launcher registration.
            if (StudioLauncherLib.parseArguments().ContainsKey("skipupdate")) {
                Debug.Log("skip update argument found in Studio Launcher");

                return;
            }

            bool hasRequiredUpdates = false;
            bool hasUpdates         = false;

            // Should check & proposal update button to user.
            Debug.Log("Read Server Version");

            var serverVersion = await this._networkRepository.ReadVersionInfoAsync();

            // A server answer with no local version means an update is required. With an invalid
            // local version, any newer release makes the update required; with a valid one, newer
            // releases make it optional unless one of them is mandatory. For example, a valid
            // local version with two newer dates and none mandatory sets only hasUpdates. A null
            // server answer sets neither flag.
            if (localVersion == null && serverVersion != null) {
                hasRequiredUpdates = true;
            }
            else if (serverVersion != null) {
                var dateList = serverVersion.getNewVersionDates(localVersion.version);

                if (!serverVersion.isMyVersionIsValid(localVersion.version)) {
                    hasRequiredUpdates = dateList.Count != 0;
                }
                else {
                    hasUpdates         = dateList.Count != 0;
                    hasRequiredUpdates = serverVersion.isHaveMandatory(localVersion.version);
                }
            }

            var latestVersionNumber = "";
            if (hasRequiredUpdates || hasUpdates) {
                // The last entry of patchVersionList is taken as the latest version named in the
                // message.
                latestVersionNumber = serverVersion.patchVersionList[serverVersion.patchVersionList.Count - 1]
                                                   .ToString();
            }

            if (hasRequiredUpdates) {
                var message =
                    $"Studio {latestVersionNumber} has been released and is required to run.\r\n" +
                    $"Please update now to continue using the application.";

                var window = UpdateCancelWindow.Instantiate(message, title: "");
                window.CancelText    = "Exit";
                window.UpdateNowText = "Update";

                var gotResponse = false;

                // Both buttons end the application: Update starts the patcher and quits, and Exit
                // just quits.
                window.onSubmit += () => {
                    gotResponse = true;

                    this.LaunchPatcherAndExit();
                };

                window.onCancel += () => {
                    gotResponse = true;

                    UnityEngine.Application.Quit();
                };

                // Polls once per frame, which holds back the data updates and the studio start
                // until a button is pressed.
                while (!gotResponse) {
                    await UniTask.Yield();
                }
            }
            else if (hasUpdates) {
                var message =
                    $"Studio {latestVersionNumber} has been released.\r\n" +
                    $"Would you like to update now?";

                var gotResponse = false;

                var window = UpdateCancelWindow.Instantiate(message, title: "");

                window.onSubmit += () => {
                    gotResponse = true;
                    this.LaunchPatcherAndExit();
                };
                
                // Declining only releases the wait, and startup continues on the current version.
                window.onCancel += () => {
                    gotResponse = true;
                };

                while (!gotResponse) {
                    await UniTask.Yield();
                }
            }
            else {
                Debug.Log("No patches to update to.");
            }
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
    }

    private void LaunchPatcherAndExit() {
        // Reports the patch launch with the local version before starting the patcher and
        // quitting.
        var localVersion = this._studioVersionInfoService.ClientVersionInfo;
        var text         = "Patch: " + localVersion.version.ToString().Trim();
        this._studioAnalyticsService.ReportLaunch(text);

        StudioLauncherLib.LaunchPatcher();
        Application.Quit();

    }

    private async UniTask CheckDataUpdatesAsync() {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            // no internet connection available
            return;
        }

        await UniTask.Yield();
        
        // The shared progress box comes up here, and the later stages move its value forward.
        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(0, 100, "Checking new patches...");

        // Replace info is downloaded only when the updater reports a newer one. The parts updates
        // and then the contest palette follow in that order.
        if (await this._replaceInfoUpdater.CheckNewUpdateAsync()) {
            ProgressBox.current.setProgressInfo(5, 100, "Updating replace info...");
            await this._replaceInfoUpdater.DownloadAndApplyNewUpdateAsync();    
        }

        await this.CheckNewPartsUpdatesAsync();
        await _contestPaletteUpdater.UpdateContestPaletteAsync();
    }
    
    private async UniTask CheckNewPartsUpdatesAsync()
    {
        await UniTask.Yield();
        Debug.Log("CheckNewPartsUpdate");
        var newPartsUpdateInfos = await this._newPartsUpdater.PrepareDownloadNewUpdatesAsync();

        // Check version of parts and whether to update.
        if (newPartsUpdateInfos.Count != 0) {
            // Runs only when the updater returned at least one update.
            await this.UpdateNewsPartsAsync(newPartsUpdateInfos);
        }
    }

    /// <summary>
    /// The server's notices for this version, one popup after the other.
    /// </summary>
    private async UniTask ShowCriticalNotificationsAsync()
    {
        // Notices are shown one at a time. Each popup is awaited through a completion source that
        // its view's Closed event completes. HasMoreNotifications is true for all but the last, so
        // three notices get true, true, false. TrySetResult ignores any repeated Closed event, and
        // an empty list shows nothing.
        var notifications = await _criticalNotificationService.LoadCriticalNotificationsAsync();
        for (int i = 0; i < notifications.Count; i++) {
            var controller = _criticalNotificationControllerFactory.Create(new ICriticalNotificationController.InitializationData {
                Notification = notifications[i], HasMoreNotifications = i < notifications.Count - 1,
            });
            var closed = new UniTaskCompletionSource();
            controller.View.Closed += () => closed.TrySetResult();
            await closed.Task;
        }
    }

    private async UniTaskVoid StartStudioAsync()
    {
        await UniTask.Yield();
        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(10, 100, "Checking database...");

        // Outdated parts data is emptied, listeners are told through NewPartsDownloadedSignal, and
        // the index is rebuilt before anything loads from it.
        var outdatedLocalUpdates =_newPartsUpdater.GetOutdatedLocalUpdates();
        if (outdatedLocalUpdates.Count != 0) {
            ProgressBox.current.setProgressInfo(95, 100, "Rebuilding database...");

            UniTask.Yield();

            foreach (var outdatedPath in outdatedLocalUpdates) {
                FileIOUtility.EmptyFolder(new DirectoryInfo(outdatedPath));    
            }

            _signalBus.Fire<NewPartsDownloadedSignal>();

            await this._newPartsUpdater.RebuildIndexAsync();
        }

        // When unavailable colours are hidden in the palette, loading of brick meta info is
        // awaited with visible progress before the scene loads; otherwise it runs in the
        // background.
        if (_preferences.BelleMexConfig.IsHideUnavailableColorInBuildingPalette) {
            await LoadAvailableBricksInfoAsync();
        } else {
            _brickMetaInfoManager.LoadAllMetaInfoAsync().Forget();
        }

        LoadScene_BuildModeAsync().Forget();
    }

    private async UniTask UpdateNewsPartsAsync(List<UpdateInfo> newPartsUpdateInfos)
    {
        await UniTask.Yield();
        Debug.Log("Download New Parts");

        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(0, 100, "New parts database is available...");

        await UniTask.Yield();

        // Outdated local data is cleared before the new downloads start.
        var outdatedLocalUpdates =_newPartsUpdater.GetOutdatedLocalUpdates();
        foreach (var outdatedPath in outdatedLocalUpdates) {
            FileIOUtility.EmptyFolder(new DirectoryInfo(outdatedPath));    
        }

        var updateFailed = false;
        foreach (var item in newPartsUpdateInfos) {
            // Progress spans 0 to 90 across the items. With 4 updates, the second one (index 1)
            // shows round((1 + 1) / 4 * 90) = 45.
            ProgressBox.current.setProgressInfo(Mathf.RoundToInt((1f*newPartsUpdateInfos.IndexOf(item)+1)/newPartsUpdateInfos.Count*90), 100, "Downloading new parts updates...");
            
            await UniTask.Yield();

            // Each update is downloaded on its own so progress moves per item. A failure is
            // recorded, but the remaining items are still tried.
            if (!await this._newPartsUpdater.DownloadNewUpdatesAsync(
                    new List<UpdateInfo> { item })) {
                updateFailed = true;
            }
        }

        // Fired after the downloads whether or not they succeeded.
        _signalBus.Fire<NewPartsDownloadedSignal>(); 

        // The index is rebuilt and the part IDs and version info reloaded only when every download
        // worked; an exception during this step also counts as a failure.
        if (!updateFailed) {
            ProgressBox.current.setProgressInfo(95, 100, "Rebuilding database...");

            await UniTask.Yield();
            try {
                await this._newPartsUpdater.RebuildIndexAsync();
                _partIdInfoManager.LoadNewPartsUpdates();

                this._studioVersionInfoService.ReloadVersionInfo();
            } catch (Exception e) {
                Debug.LogException(e);
                updateFailed = true;
            }
        }

        // On any failure, all cached updates are discarded, listeners are told again and the index
        // is rebuilt. An exception from this rebuild is not caught here; it reaches the catch
        // around CheckDataUpdatesAsync.
        if (updateFailed) {
            this._newPartsUpdater.RemoveAllCachedUpdates();
            _signalBus.Fire<NewPartsDownloadedSignal>();
            await this._newPartsUpdater.RebuildIndexAsync();
        }
    }
    
    private async UniTask LoadAvailableBricksInfoAsync()
    {
        await UniTask.Yield();
        // The progress object is read before the load starts and polled every frame while the task
        // is pending, so the box follows the load's own Total and Text.
        BasicProgressData progressData = _brickMetaInfoManager.LoadAllMetaInfoProgressData;
        var task                           = _brickMetaInfoManager.LoadAllMetaInfoAsync();
        ProgressBox.current.setProgressInfo(0, progressData.Total, progressData.Text);

        while (task.Status == UniTaskStatus.Pending) {
            ProgressBox.current.setProgressInfo(progressData.ProgressValue, progressData.Total, progressData.Text);
            await UniTask.NextFrame();
        }
    }
    
    private async UniTaskVoid LoadScene_BuildModeAsync()
    {
        await UniTask.Yield();
        ProgressBox.current.setProgressInfo(99, 100, "Loading database...");

        // Every physics database and the part revision info are initialized synchronously before
        // the scene switch.
        foreach (var databaseService in _physicsDatabaseServices) {
            databaseService.Initialize();
        }
        _studioPartRevisionInfoService.Initialize();

        ProgressBox.current.setProgressInfo(99, 100, "Loading build scene...");
        await UniTask.Yield();

        // Loads the scene at build index 1, which replaces the current scene.
        SceneManager.LoadScene(1);
    }
}
