/*
 * Keeps separate undo and redo stacks for each loaded file and runs actions on them. Each
 * LDrawFile gets its own pair of lists in the two maps. undoActionList and redoActionList point at
 * the current file's pair and are switched whenever LoadedFileService raises FileChanged.
 * addAction pushes onto the undo stack, trims it to 500 and clears redo. Undo and Redo move
 * actions between the stacks, handling runs of sub-actions together, then raise onChanged and
 * onUndoRedo. GetContext reports the top of the undo stack as a short status string.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Script;
using Script.PriviNex.Analytics;
using Script.Services;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class UndoRedoManager : IContext
{
    public delegate void VoidDelegate();

    private const string LogTemplate = "UndoRedoManager: {0}";
    private const string UndoStackStateTemplate = "Undo Stack: {0}";
    private const string UndoStackEmptyState = "Empty";

    private static UndoRedoManager _instance;
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Keyed by file instance; the list for the current file is the same object as redoActionList.
    /// </summary>
    private Dictionary<LDrawFile, List<IUndoAction>> redoActionListMap;

    /// <summary>
    /// Alias into the map for the current file; it stays null until a file change or addAction
    /// assigns it.
    /// </summary>
    private List<IUndoAction> redoActionList;
    private Dictionary<LDrawFile, List<IUndoAction>> undoActionListMap;

    private List<IUndoAction> undoActionList;

    private UndoRedoManager()
    {
        undoActionListMap = new Dictionary<LDrawFile, List<IUndoAction>>();
        redoActionListMap = new Dictionary<LDrawFile, List<IUndoAction>>();

        // Reusing an already-mapped file's lists keeps its history across file switches; a null
        // file leaves the current lists untouched.
        LoadedFileService.Instance.FileChanged += () =>
        {
            LDrawFile file = LoadedFileService.Instance.LoadedFile;
            if (file == null)
            {
                return;
            }

            if (undoActionListMap.ContainsKey(file))
            {
                undoActionList = undoActionListMap[file];
                redoActionList = redoActionListMap[file];
            }
            else
            {
                undoActionList = new List<IUndoAction>();
                redoActionList = new List<IUndoAction>();
                undoActionListMap.Add(file, undoActionList);
                redoActionListMap.Add(file, redoActionList);
            }
        };
    }

    public bool IsEmpty_Undo
    {
        get
        {
            if (undoActionList == null)
            {
                return true;
            }
            return undoActionList.Count == 0;
        }
    }

    public bool IsEmpty_Redo
    {
        get
        {
            if (redoActionList == null)
            {
                return true;
            }
            return redoActionList.Count == 0;
        }
    }

    public static UndoRedoManager Instance
    {
        get
        {
            // The lock only guards creation of the single instance.
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new UndoRedoManager();
                }
            }

            return _instance;
        }
    }

    public VoidDelegate onChanged;

    public VoidDelegate onUndoRedo;
    
    public void clear()
    {
        // Every assignment in this class sets both lists together, so if either is non-null both
        // are.
        if (undoActionList == null && redoActionList == null)
        {
            return;
        }

        undoActionList.Clear();
        redoActionList.Clear();

        var onChanged = this.onChanged;
        if (onChanged != null)
        {
            onChanged();
        }
    }

    public void addAction(IUndoAction action)
    {
        //操作埋点
        EventTrackingHelper.Instance.LogAction(action.GetType().ToString());
        var file = LoadedFileService.Instance.LoadedFile;
        // A file not yet in the map gets a fresh pair here. For a file already mapped, the current
        // lists are used as they are, which relies on FileChanged having pointed them at that
        // file.
        if (!undoActionListMap.ContainsKey(file))
        {
            undoActionList = new List<IUndoAction>();
            redoActionList = new List<IUndoAction>();
            undoActionListMap.Add(file, undoActionList);
            redoActionListMap.Add(file, redoActionList);
        }

         // Actions recorded while a pasted brick is being dragged become sub-actions, so Undo
         // rolls them back together with the action below them.
         if (SelectionManager.Instance.IsOnDraggingBrickByPaste)
         {
             action.IsSubAction = true;
         }
        undoActionList.Add(action);
        // The undo stack is capped at 500; adding the 501st action drops the oldest, at index 0.
        if (undoActionList.Count > 500)
        {
            undoActionList.RemoveAt(0);
        }
        // Any new action discards the redo history.
        redoActionList.Clear();

        if (LoadedFileService.Instance.LoadedFile != null)
        {
            LoadedFileService.Instance.LoadedFile.IsModified = true;
        }

        onChanged?.Invoke();
    }

    /// <summary>
    /// 回退
    /// </summary>
    public void Undo()
    {
        // 悬浮状态下的操作是不计入回退功能的
        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            // Read before clearSelection, which ends the drag. A drag that did not come from paste
            // stops here; a paste drag continues into the undo stack.
            var isByPaste = SelectionManager.Instance.IsOnDraggingBrickByPaste;
            SelectionManager.Instance.clearSelection();
            if (!isByPaste)
            {
                return;
            }
        }

        if (this.undoActionList == null || this.undoActionList.Count == 0)
        {
            return;
        }

        IUndoAction action;
        // Pops the top action, moves it to redo and undoes it, continuing while the popped action
        // is a sub-action and more remain. With [A, B(sub), C(sub)], C and B continue the loop and
        // A stops it; redo ends as [C, B, A].
        do
        {
            action = this.undoActionList[this.undoActionList.Count - 1];
            this.undoActionList.Remove(action);
            redoActionList.Add(action);
            Debug.Log(action);
            EventTrackingHelper.Instance.LogAction(action.GetType().ToString());
            try
            {
                action.undo();
            }
            catch (System.Exception ex)
            {
                Debug.Log("Undo Fail: " + ex);
                // A failed undo takes the action back off redo, so it leaves both stacks.
                redoActionList.Remove(action);
            }
        } while (action.IsSubAction && undoActionList.Count > 0);

        onChanged?.Invoke();
        onUndoRedo?.Invoke();
    }

    /// <summary>
    /// 恢复
    /// </summary>
    public void Redo()
    {
        if (redoActionList == null || redoActionList.Count == 0)
        {
            return;
        }

        // Pops the top of redo and redoes it, continuing while the next top is a sub-action. From
        // redo [C(sub), B(sub), A]: A is redone, B is on top and is a sub-action, so B follows,
        // then C; the undo stack returns to [A, B, C].
        IUndoAction action, subAction;
        do
        {
            action = redoActionList[redoActionList.Count - 1];
            redoActionList.Remove(action);
            undoActionList.Add(action);
            Debug.Log(action);
            EventTrackingHelper.Instance.LogAction(action.GetType().ToString());
            try
            {
                action.redo();
            }
            catch (System.Exception e)
            {
                Debug.Log("Redo Fail: " + e);
                // A failed redo is taken back off the undo stack, so it is dropped from both.
                undoActionList.Remove(action);
            }

            subAction = redoActionList.Count == 0 ? null : redoActionList[redoActionList.Count - 1];
        } while (subAction != null && subAction.IsSubAction);

        onChanged?.Invoke();
        onUndoRedo?.Invoke();
    }

    /// <summary>
    /// Removes a given action from the undo stack without touching redo; onChanged is raised even
    /// when the action was not found.
    /// </summary>
    public void RemoveUndoAction(IUndoAction action)
    {
        if (action == null)
        {
            return;
        }

        if (this.undoActionList == null || this.undoActionList.Count == 0)
        {
            return;
        }

        if (this.undoActionList.Contains(action))
        {
            this.undoActionList.Remove(action);
        }

        onChanged?.Invoke();
    }

    public object GetContext()
    {
        if (undoActionList == null)
        {
            return string.Format(LogTemplate, string.Format(UndoStackStateTemplate, UndoStackEmptyState));
        }

        string state;
        int actionCount = undoActionList.Count;
        // Lists the top two action type names, newest first.
        if (actionCount >= 2)
        {
            var topAction = undoActionList[undoActionList.Count - 1].GetType().Name;
            var subTopAction = undoActionList[undoActionList.Count - 2].GetType().Name;
            state = string.Format(UndoStackStateTemplate, topAction + "," + subTopAction);
        }
        else if (actionCount == 1)
        {
            var topAction = undoActionList[undoActionList.Count - 1].GetType().Name;
            state = string.Format(UndoStackStateTemplate, topAction);
        }
        else
        {
            // An existing but empty stack yields just the empty word, while a null stack is
            // wrapped in the stack template.
            state = UndoStackEmptyState;
        }
        

        return string.Format(LogTemplate, state);
    }
}
