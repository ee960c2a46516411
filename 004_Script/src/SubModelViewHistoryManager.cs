/*
 * Keeps a stack of models for each loaded file so the user can step back out of submodels.
 * ViewSubModel pushes the model it is given, and BackToParent pops the latest one and makes it
 * active. Each raises a flag so the next ActiveModelChanged leaves the stack alone, while any
 * other change of active model clears that file's stack. The constructor subscribes to
 * FileChanged, and Initialize and Dispose add and remove the ActiveModelChanged handler.
 */
using System;
using System.Collections.Generic;
using Script.Services;
using Zenject;

public class SubModelViewHistoryManager : IInitializable, IDisposable
{
    private readonly Dictionary<LDrawFile, List<LDrawModel>> _fileToViewingModelHMap =
        new Dictionary<LDrawFile, List<LDrawModel>>();

    private readonly ILoadedFileService _loadedFileService;
    private bool skipActiveModelChangedEvent;

    private SubModelViewHistoryManager(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        _loadedFileService.FileChanged += OnFileChanged;
        Instance = this;
    }

    public bool HasHistory
    {
        get
        {
            if (_loadedFileService.LoadedFile == null) return false;

            if (!_fileToViewingModelHMap.TryGetValue(_loadedFileService.LoadedFile, out var historyModelList))
                return false;

            return historyModelList.Count > 0;
        }
    }

    public int HistoryCount
    {
        get
        {
            // -1 tells a file with no entry apart from an empty stack. Unlike HasHistory, this
            // assumes LoadedFile is not null, because a null dictionary key throws.
            if (!_fileToViewingModelHMap.TryGetValue(_loadedFileService.LoadedFile, out var historyModelList))
                return -1;

            return historyModelList.Count;
        }
    }

    public static SubModelViewHistoryManager Instance { get; private set; }

    public void Initialize()
    {
        _loadedFileService.ActiveModelChanged += HandleActiveModelChanged;
    }

    public void ViewSubModel(LDrawModel model)
    {
        // Add Old To History
        if (!_fileToViewingModelHMap.TryGetValue(_loadedFileService.LoadedFile, out var historyModelList))
        {
            historyModelList = new List<LDrawModel>();
            _fileToViewingModelHMap.Add(_loadedFileService.LoadedFile, historyModelList);
        }

        historyModelList.Add(model);
        // The next ActiveModelChanged will only reset this flag instead of clearing the history.
        skipActiveModelChangedEvent = true;
    }

    public void BackToParent()
    {
        if (_fileToViewingModelHMap.TryGetValue(_loadedFileService.LoadedFile, out var historyModelList))
        {
            if (historyModelList.Count > 0)
            {
                // The flag is set before ActiveModel is assigned, so if that assignment raises
                // ActiveModelChanged, the stack is kept.
                skipActiveModelChangedEvent = true;
                var recentHistory = historyModelList[historyModelList.Count - 1];
                historyModelList.Remove(recentHistory);
                _loadedFileService.LoadedFile.ActiveModel = recentHistory;
            }
            else
            {
                // An empty stack falls back to the file's first submodel. A file with no entry
                // does nothing.
                _loadedFileService.LoadedFile.ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
            }
        }
    }

    private void HandleActiveModelChanged()
    {
        if (_loadedFileService.LoadedFile != null && !skipActiveModelChangedEvent)
        {
            if (_fileToViewingModelHMap.TryGetValue(_loadedFileService.LoadedFile, out var historyModelList))
                historyModelList.Clear();
            else
                _fileToViewingModelHMap[_loadedFileService.LoadedFile] = new List<LDrawModel>();
        }

        // The flag is cleared on every event, so each skip covers exactly one event.
        skipActiveModelChangedEvent = false;
    }

    private void OnFileChanged()
    {
        // Loading another file drops a pending skip so it cannot suppress clearing for the new
        // file.
        skipActiveModelChangedEvent = false;
    }

    public void Dispose()
    {
        _loadedFileService.ActiveModelChanged -= HandleActiveModelChanged;
    }
}
