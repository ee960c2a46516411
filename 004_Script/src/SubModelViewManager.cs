/*
 * Tracks which model of the loaded LDraw file is shown, keeping a per-file stack of the sub-models
 * entered so the user can step back to parent models. Entering a sub-model pushes onto that file's
 * stack and sets the file's ActiveModel. BackToParent pops, and a stack of one entry or fewer
 * falls back to SubModels[0], which the code treats as the main model. Because the dictionary is
 * keyed by file, histories are kept across file switches. The constructor publishes the instance
 * as the static Instance; Initialize subscribes to file changes and Dispose removes that
 * subscription.
 */
using System;
using System.Collections.Generic;
using Zenject;

public class SubModelViewManager : IInitializable, IDisposable
{
    private readonly Script.Services.ILoadedFileService _loadedFileService;
    public static SubModelViewManager Instance { get; private set; }
    /// <summary>
    /// Needs a loaded file with at least one model, because it indexes SubModels[0].
    /// </summary>
    public bool IsViewingSubModel => _loadedFileService.LoadedFile.ActiveModel !=
                                     _loadedFileService.LoadedFile.SubModels[0];
    /// <summary>
    /// Returns 0 when the loaded file has no stack yet.
    /// </summary>
    public int HistoryCount => !_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var history) ? 0 : history.Count;

    private readonly Dictionary<LDrawFile, Stack<LDrawModel>> _fileToViewingModelHistoryMap =
        new Dictionary<LDrawFile, Stack<LDrawModel>>();

    private SubModelViewManager(Script.Services.ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        Instance = this;
    }

    public void Initialize()
    {
        _loadedFileService.FileChanged += OnFileChanged;
    }

    public void Dispose()
    {
        _loadedFileService.FileChanged -= OnFileChanged;
    }

    /// <summary>
    /// Replaces the history with a whole lineage. It clears the stack, pushes the models from first
    /// to last, and shows the last one; the array needs at least one element because its last
    /// element is indexed. For example, [A, B, C] leaves C on top, so BackToParent then shows B.
    /// </summary>
    public void ViewSubModel(LDrawModel[] viewedModelLineage)
    {
        ClearViewHistory(_loadedFileService.LoadedFile);

        //Add the actual viewed model to the viewing history
        if (!_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var history))
        {
            history = new Stack<LDrawModel>();
            _fileToViewingModelHistoryMap.Add(_loadedFileService.LoadedFile, history);
        }

        foreach (var submodel in viewedModelLineage)
        {
            history.Push(submodel);
        }

        _loadedFileService.LoadedFile.ActiveModel = viewedModelLineage[viewedModelLineage.Length - 1];
    }

    /// <summary>
    /// Adds one level on top of the existing history instead of clearing it.
    /// </summary>
    public void ViewSubModel(LDrawModel submodel)
    {
        //Add the actual viewed model to the viewing history
        if (!_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var history))
        {
            history = new Stack<LDrawModel>();
            _fileToViewingModelHistoryMap.Add(_loadedFileService.LoadedFile, history);
        }

        history.Push(submodel);

        _loadedFileService.LoadedFile.ActiveModel = submodel;
    }

    /// <summary>
    /// Does nothing when the file has no stack. With one entry or none left, it clears the stack
    /// and returns to SubModels[0] instead of popping.
    /// </summary>
    public void BackToParent()
    {
        //Reveil parent model
        if (_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var history))
        {
            if (history.Count > 1)
            {
                history.Pop();
                var newModel = history.Peek();
                _loadedFileService.LoadedFile.ActiveModel = newModel;
            }
            else
            {
                ReturnToMainModel();
            }
        }
    }

    public void ReturnToMainModel()
    {
        ClearViewHistory(_loadedFileService.LoadedFile);
        _loadedFileService.LoadedFile.ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
    }

    /// <summary>
    /// Only adds an empty stack for a non-null file that has not been seen before; existing
    /// histories are left as they are.
    /// </summary>
    private void OnFileChanged()
    {
        //if new file
        if (_loadedFileService.LoadedFile != null && !_fileToViewingModelHistoryMap.ContainsKey(_loadedFileService.LoadedFile))
        {
            _fileToViewingModelHistoryMap[_loadedFileService.LoadedFile] = new Stack<LDrawModel>();
        }
    }

    /// <summary>
    /// Empties the stack in place, so the map keeps its entry for the file.
    /// </summary>
    private void ClearViewHistory(LDrawFile file)
    {
        if (_fileToViewingModelHistoryMap.TryGetValue(file, out var history))
        {
            history.Clear();
        }
    }
}
