/*
 * Initialize subscribes to the loaded-file service and Dispose unsubscribes; each change appends
 * the new file once and marks it current. Tabbar shares the same list through OpenedLDrawFileList,
 * removes closed files from it and clears the current file. All the hidden-part calls go through
 * HiddenParts, which picks the set of the current file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using Zenject;

/// <summary>
/// The files open as tabs, in the order they were opened, and the parts hidden in each. A file that
/// becomes the loaded file gets a tab.
/// </summary>
public class TabbarManager : IInitializable, IDisposable
{
    private readonly ILoadedFileService _loadedFileService;
    private readonly Dictionary<LDrawFile, HashSet<LDrawPart>> hiddenPartsByFile = new Dictionary<LDrawFile, HashSet<LDrawPart>>();

    public List<LDrawFile> tabbedLDrawFileList = new List<LDrawFile>();
    public LDrawFile currentOpeningLDrawFile;

    public static TabbarManager Instance { get; private set; }

    public TabbarManager(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        Instance = this;
    }

    /// <summary>
    /// The field itself, not a copy, so removals made through this property change
    /// tabbedLDrawFileList.
    /// </summary>
    public List<LDrawFile> OpenedLDrawFileList => tabbedLDrawFileList;

    public void Initialize()
    {
        _loadedFileService.FileChanged += HandleFileChanged;
    }

    public void Dispose()
    {
        _loadedFileService.FileChanged -= HandleFileChanged;
    }

    private void HandleFileChanged()
    {
        var file = _loadedFileService.LoadedFile;
        if (file == null)
            return;
        // Reopening a file that already has a tab keeps its place: opening A, B, then A again
        // leaves [A, B] with A current.
        if (!tabbedLDrawFileList.Contains(file))
            tabbedLDrawFileList.Add(file);
        currentOpeningLDrawFile = file;
    }

    private HashSet<LDrawPart> HiddenParts
    {
        get {
            // The current file comes first and the loaded file is the fallback. With neither, a
            // new set is returned and dropped, so registrations are lost and the count is 0.
            var file = currentOpeningLDrawFile ?? _loadedFileService.LoadedFile;
            if (file == null)
                return new HashSet<LDrawPart>();
            if (!hiddenPartsByFile.TryGetValue(file, out var parts))
                hiddenPartsByFile[file] = parts = new HashSet<LDrawPart>();
            return parts;
        }
    }

    public void registerHiddePartOnCurrentLDrawFile(LDrawPart part) => HiddenParts.Add(part);
    public void registerHiddePartOnCurrentLDrawFile(List<LDrawPart> partList) => HiddenParts.UnionWith(partList);
    public void unregisterHiddenPartOnCurrentLDrawFile(LDrawPart part) => HiddenParts.Remove(part);

    public void unregisterHiddenPartOnCurrentLDrawFile(List<LDrawPart> partList)
    {
        if (partList != null)
            HiddenParts.ExceptWith(partList);
    }

    public List<LDrawPart> getHiddenListOfCurrentLDrawFile() => HiddenParts.ToList();

    public int getNumberOfHiddenParts() => HiddenParts.Count;
}
