using System.Collections.Generic;
using System.Threading;
using Script.Services;
using UnityEngine;

/// <summary>
/// The tab bar over the viewports: a tab for each open file. Clicking a tab brings its file to the
/// front; closing the last tab leaves no file loaded. Its arrows bring the previous or next open
/// file to the front and are disabled where there is none.
/// </summary>
public class Tabbar : MonoBehaviour
{
    [SerializeField] private Tabbar_TabItem _tabItemPrefab;
    [SerializeField] private TabBar_PrevTab _prevTab;
    [SerializeField] private TabBar_NextTab _nextTab;

    public static Tabbar Current { get; private set; }

    public Dictionary<LDrawFile, Tabbar_TabItem> OpenedTabMap { get; } = new Dictionary<LDrawFile, Tabbar_TabItem>();

    public void UpdateTabbarItemForCollaboration(LDrawFile file, bool isCollaborated)
    {
        if (file != null && OpenedTabMap.TryGetValue(file, out var tab))
            tab.IsCollaboratedModel = isCollaborated;
    }

    private SynchronizationContext _mainThread;
    private bool _isNeedUpdateArrows;

    private void HandleFileChanged()
    {
        // A file opened by the loader thread gets its tab on the main thread.
        if (SynchronizationContext.Current != _mainThread)
        {
            _mainThread.Post(_ => HandleFileChanged(), null);
            return;
        }
        _isNeedUpdateArrows = true;
        var file = LoadedFileService.Instance.LoadedFile;
        if (file == null || OpenedTabMap.ContainsKey(file) || _tabItemPrefab == null)
            return;
        var tab = Instantiate(_tabItemPrefab, transform);
        tab.ActiveFile = file;
        tab.onClick += HandleTabClick;
        tab.onClose += HandleTabClose;
        OpenedTabMap.Add(file, tab);
    }

    private static void HandleTabClick(LDrawFile file)
    {
        if (LoadedFileService.Instance.LoadedFile != file)
            BelleMex.Instance.openModelByLDrawFile(file);
    }

    private void HandleTabClose(LDrawFile file)
    {
        _isNeedUpdateArrows = true;
        OpenedTabMap.Remove(file);
        var openedFiles = TabbarManager.Instance.OpenedLDrawFileList;
        openedFiles.Remove(file);
        if (LoadedFileService.Instance.LoadedFile != file)
            return;
        if (openedFiles.Count > 0)
        {
            BelleMex.Instance.openModelByLDrawFile(openedFiles[openedFiles.Count - 1]);
            return;
        }
        TabbarManager.Instance.currentOpeningLDrawFile = null;
        LoadedFileService.Instance.ClearLoadedFile();
        BelleMex.Instance.OnCloseAll();
    }

    private static void OpenNeighbour(int offset)
    {
        var openedFiles = TabbarManager.Instance.OpenedLDrawFileList;
        int index = openedFiles.IndexOf(LoadedFileService.Instance.LoadedFile) + offset;
        if (index >= 0 && index < openedFiles.Count)
            BelleMex.Instance.openModelByLDrawFile(openedFiles[index]);
    }

    private void Awake()
    {
        Current = this;
        _prevTab.onClicked += () => OpenNeighbour(-1);
        _nextTab.onClicked += () => OpenNeighbour(1);
        _mainThread = SynchronizationContext.Current;
        LoadedFileService.Instance.FileChanged += HandleFileChanged;
        HandleFileChanged();
    }

    // The arrows look up their parts in Start, so their state is set in Update.
    private void Update()
    {
        if (!_isNeedUpdateArrows)
            return;
        _isNeedUpdateArrows = false;
        var openedFiles = TabbarManager.Instance.OpenedLDrawFileList;
        int index = openedFiles.IndexOf(LoadedFileService.Instance.LoadedFile);
        _prevTab.SetState(index > 0 ? SBButtonColor.State.Normal : SBButtonColor.State.Disabled, false);
        _nextTab.SetState(index >= 0 && index < openedFiles.Count - 1 ? SBButtonColor.State.Normal : SBButtonColor.State.Disabled, false);
    }

    private void OnDestroy()
    {
        if (LoadedFileService.Instance != null)
            LoadedFileService.Instance.FileChanged -= HandleFileChanged;
        if (Current == this)
            Current = null;
    }
}
