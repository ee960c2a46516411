/*
 * Runs one tab of the model tab bar. It shows the loaded file's name with a trailing asterisk when
 * modified, resizes the tab to fit, closes the file with an optional save, and writes periodic
 * recovery copies. The handlers that ActiveFile subscribes to the file only raise flags; Update
 * later rebuilds the label and checks the auto-save timer. Once the file has stayed modified for
 * AutoSavingTimeOut seconds, threadWorkForAutoSave runs on a new thread. The onClick, onClose and
 * onUpdateLabel delegates pass the file out to the owner.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Script.Services;
using Studio.Backend;
using UnityEngine;

public class Tabbar_TabItem : MonoBehaviour
{
    /// <summary>
    /// Seconds between the first unsaved change and an auto-save; Update compares this with
    /// TimeSpan.TotalSeconds.
    /// </summary>
    private const int AutoSavingTimeOut = 180;

    private UISprite icon;

    private bool isNeedUpdateLabel;

    private UILabel label;

    private bool mIsCollaboratedModel;

    public LDrawFileDelegate onClick;

    public LDrawFileDelegate onClose;

    public LDrawFileDelegate onUpdateLabel;

    /// <summary>
    /// Auto-save target. It is chosen on the first auto-save and reused afterwards, so later saves
    /// replace the same file.
    /// </summary>
    private string lastlySavedFilePath;

    private DateTime lastlySavedTime;

    private LDrawFile loadedFile;

    private bool mIsNeedAutoSave;

    /// <summary>
    /// The timer restarts only when the flag turns from false to true, so further edits do not push
    /// the save back. The 180 seconds count from the first unsaved change.
    /// </summary>
    private bool IsNeedAutoSave
    {
        set
        {
            if (mIsNeedAutoSave == value)
                return;
            mIsNeedAutoSave = value;
            if (mIsNeedAutoSave)
                lastlySavedTime = DateTime.Now;
        }
        get { return mIsNeedAutoSave; }
    }

    /// <summary>
    /// The modified state the label showed last time, so a relabel is requested only when that flag
    /// flips.
    /// </summary>
    private bool PrevModificationState { get; set; }

    public LDrawFile ActiveFile
    {
        set
        {
            // Assigning the same file again returns early, which keeps the handlers from being
            // added twice.
            if (loadedFile == value)
                return;
            loadedFile = value;
            updateLabel();
            loadedFile.OnModified = (Action)Delegate.Combine(loadedFile.OnModified, new Action(HandleFileModified));
            loadedFile.OnActiveModelChanged =
                (Action)Delegate.Combine(loadedFile.OnActiveModelChanged, new Action(OnUpdateLabel));
        }
        get
        {
            return loadedFile;
        }
    }

    public bool IsCollaboratedModel
    {
        get { return mIsCollaboratedModel; }
        set
        {
            if (mIsCollaboratedModel == value)
                return;
            mIsCollaboratedModel = value;
            // The icon can be set before Start has looked up the child components.
            if (icon == null) getComponents();
            if (mIsCollaboratedModel)
            {
                icon.gameObject.SetActive(true);
                icon.spriteName = "plug-active@2x";
                label.GetComponent<UIWidget>().leftAnchor.absolute = 22;
                // Removing the handler before adding it avoids a second subscription when the flag
                // is set true again.
                CollaborationManager.current.onConnectionStateChanged -= OnConnectionStateChanged;
                CollaborationManager.current.onConnectionStateChanged += OnConnectionStateChanged;
            }
            else
            {
                icon.gameObject.SetActive(false);
                label.GetComponent<UIWidget>().leftAnchor.absolute = 16;
            }

            updateLabel();
        }
    }

    private void HandleFileModified()
    {
        // Runs on every modification. Label work is left for Update, and IsNeedAutoSave follows
        // the file's flag.
        if (PrevModificationState != loadedFile.IsModified)
            isNeedUpdateLabel = true;
        IsNeedAutoSave = loadedFile.IsModified;
    }

    private void OnUpdateLabel()
    {
        isNeedUpdateLabel = true;
    }

    private void OnUpdateLabel2(LDrawModel prevModel)
    {
        isNeedUpdateLabel = true;
    }

    private void OnConnectionStateChanged()
    {
        if (CollaborationManager.current.isConnected)
        {
            icon.spriteName = "plug-active@2x";
        }
        else
        {
            icon.spriteName = "plug-inactive@2x";
        }
    }

    private void updateLabel()
    {
        if (label == null) getComponents();

        string text;
        // The label shows only the part after the last directory separator, plus * when modified.
        // On a system using /, a path ending in models/car.io shows car.io, or car.io* when
        // modified.
        if (loadedFile.FilePath == null)
            text = "Untitled Model";
        else
            text = loadedFile.FilePath.Contains("" + Path.DirectorySeparatorChar)
                ? loadedFile.FilePath.Substring(
                    loadedFile.FilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1)
                : loadedFile.FilePath;
        if (IsCollaboratedModel)
            label.leftAnchor.absolute = 22;
        else
            label.leftAnchor.absolute = 16;

        if (loadedFile.IsModified)
            text += "*";
        PrevModificationState = loadedFile.IsModified;

        label.text = text;
        // Starts with the right anchor at minus the current width and lets ShrinkContent reduce
        // the font. While the font is smaller than the default, the anchor widens by 5 pixels and
        // the fit is retried, up to 100 times (500 pixels).
        label.rightAnchor.absolute = -label.width;
        label.overflowMethod = UILabel.Overflow.ShrinkContent;
        label.ProcessText(false, true);
        label.UpdateAnchors();
        for (var i = 0; i < 100; i++)
        {
            if (label.finalFontSize == label.defaultFontSize)
                break;
            label.rightAnchor.absolute += 5;
            label.overflowMethod = UILabel.Overflow.ShrinkContent;
            label.ProcessText(false, true);
            label.UpdateAnchors();
        }

        // Tab width is the label width plus the left offset plus 30. For example, 87 + 16 + 30 =
        // 133 is raised to 134.
        var newTabWidth = label.width + label.leftAnchor.absolute + 30;
        if (newTabWidth % 2 == 1
        ) //Because the width of the Close button is 20, the width of the whole tab must be a even. Otherwise, the Close button will be in a wrong position.
            newTabWidth++;
        GetComponent<UIWidget>().width = newTabWidth;
        // With the tab sized, the right anchor is fixed 30 pixels in from the edge, and the
        // children re-anchor to the new width.
        label.rightAnchor.absolute = -30;
        label.ProcessText(false, true);
        label.UpdateAnchors();
        foreach (Transform child in transform)
            child.SendMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

        if (onUpdateLabel != null)
            onUpdateLabel(loadedFile);
    }

    public void OnClick()
    {
        if (onClick != null)
            onClick(loadedFile);
    }

    /// <summary>
    /// bResult true means save first. A path that is empty, does not end in .io in any letter case,
    /// or is missing on disk needs a location from the file browser. The tab is torn down only in
    /// that browser's success callback; cancelling clears IsOnExitRoutine and keeps the tab open.
    /// </summary>
    public void OnClickCloseCommit(bool bResult)
    {
        if (bResult)
        {
            if (string.IsNullOrEmpty(loadedFile.FilePath) || !loadedFile.FilePath.ToLower().EndsWith(".io") ||
                 !File.Exists(loadedFile.FilePath))
            {
                FileBrowserHelper.Current.SaveModel(filePath =>
                    {
                        BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);
                        // Delegate.Remove matches on target and method, so a new Action for the
                        // same handler removes the one that ActiveFile added.
                        loadedFile.OnModified = (Action)Delegate.Remove(loadedFile.OnModified, new Action(HandleFileModified));
                        loadedFile.OnActiveModelChanged = (Action)Delegate.Remove(loadedFile.OnActiveModelChanged, new Action(OnUpdateLabel));
                        
                        gameObject.transform.SetParent(null);
                        Destroy(gameObject);
                        loadedFile.DisposeCachedMesh();
                        onClose?.Invoke(loadedFile);
                    }, () =>
                    {
                        GameWorld.Current.IsOnExitRoutine = false;
                    });
                return;
            }

            BelleMexWrapper.Instance.saveModelToLocalFileSystem();
        }

        // Teardown order: unsubscribe, detach from the tab bar, destroy (Unity defers this to the
        // end of the frame), free the cached mesh, then notify the owner.
        loadedFile.OnModified = (Action)Delegate.Remove(loadedFile.OnModified, new Action(HandleFileModified));
        loadedFile.OnActiveModelChanged =
            (Action)Delegate.Remove(loadedFile.OnActiveModelChanged, new Action(OnUpdateLabel));
        
        gameObject.transform.SetParent(null);
        Destroy(gameObject);
        loadedFile.DisposeCachedMesh();
        onClose?.Invoke(loadedFile);
    }

    /// <summary>
    /// With isForced, unsaved changes are thrown away without asking.
    /// </summary>
    public void close(bool isForced = false)
    {
        // The dialog's answer feeds OnClickCloseCommit, so nothing closes until the user responds.
        // Cancelling only clears IsOnExitRoutine.
        if (loadedFile.IsModified && !isForced)
        {
            var saveNoCancelMessageDialog = SaveNoCancelMessageDialog.Instantiate();
            saveNoCancelMessageDialog.Text = "Save changes of this model before closing?";
            saveNoCancelMessageDialog.onSubmit += OnClickCloseCommit;
            saveNoCancelMessageDialog.onCancel +=
                flag => { GameWorld.Current.IsOnExitRoutine = false; };
        }
        else
        {
            OnClickCloseCommit(false);
        }
    }

    private void OnClickClose(GameObject obj)
    {
        close(false);
    }

    private void getComponents()
    {
        // Expects child objects named Label and Icon.
        label = transform.Find("Label").GetComponent<UILabel>();
        icon = transform.Find("Icon").GetComponent<UISprite>();
    }

    private void initEventHandler()
    {
        var close = transform.Find("Close");
        close.GetComponent<UIEventListener>().onClick = OnClickClose;
    }

    private void OnDestroy()
    {
        // Unsubscribes so the collaboration manager stops calling into a destroyed tab.
        if (CollaborationManager.current != null)
        {
            CollaborationManager.current.onConnectionStateChanged -= OnConnectionStateChanged;
        }
    }

    // Use this for initialization
    private void Start()
    {
        if (label == null)
            getComponents();
        initEventHandler();

        // Selects this tab's toggle when its file is the one currently loaded.
        if (LoadedFileService.Instance.LoadedFile == loadedFile)
            GetComponent<UIToggle>().Set(true, true);
    }

    // Update is called once per frame
    private void Update()
    {
        // Also relabels whenever the font is still shrunk, so the tab keeps retrying the fit until
        // the text fits at the default size.
        if (isNeedUpdateLabel || label.finalFontSize != label.defaultFontSize)
        {
            updateLabel();
            isNeedUpdateLabel = false;
        }

        // Auto-save is skipped in the macOS editor and when auto recovery is turned off.
        if (Application.platform != RuntimePlatform.OSXEditor
            && Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery && IsNeedAutoSave)
        {
            var timeSpan = DateTime.Now - lastlySavedTime;
            if (timeSpan.TotalSeconds >= AutoSavingTimeOut)
            {
                // Creates the directory on the main thread before the worker starts.
                if (!Directory.Exists(StudioPathInfoManager.Instance.AutoSaveModelDirectory))
                    Directory.CreateDirectory(StudioPathInfoManager.Instance.AutoSaveModelDirectory);
                // Clearing the flag before the thread starts stops the next frame from launching a
                // second save.
                IsNeedAutoSave = false;
                new Thread(threadWorkForAutoSave).Start();
            }
        }
    }

    private void threadWorkForAutoSave()
    {
        // The first save builds a name from the model name and the last saved time in 12-hour
        // hh_mm_ss form. If that name is taken, a random 0–9999 suffix is added until the name is
        // free.
        if (string.IsNullOrEmpty(lastlySavedFilePath))
        {
            lastlySavedFilePath = StudioPathInfoManager.Instance.AutoSaveModelDirectory +
                                  loadedFile.ActiveModel.ModelName + "_" + lastlySavedTime.ToString("hh_mm_ss") + ".ldr";
            while (File.Exists(lastlySavedFilePath))
                lastlySavedFilePath = StudioPathInfoManager.Instance.AutoSaveModelDirectory +
                                      loadedFile.ActiveModel.ModelName + "_" +
                                      lastlySavedTime.ToString("hh_mm_ss") + "_" +
                                      UnityEngine.Random.Range(0, 10000) + ".ldr";
        }
        else if (File.Exists(lastlySavedFilePath))
        {
            // Later saves delete the previous file and write to the same path again.
            File.Delete(lastlySavedFilePath);
        }

        try
        {
            using (var ms = new MemoryStream())
            {
                var bytes = Encoding.UTF8.GetBytes(loadedFile.Write(false, false));
                ms.Write(bytes, 0, bytes.Length);
                ms.Flush();

                File.WriteAllBytes(lastlySavedFilePath, ms.ToArray());
                ms.Close();
                lastlySavedTime = DateTime.Now;
            }
        }
        catch (Exception e)
        {
            // Setting the flag again after a failure restarts the timer when the flag was clear,
            // so the next attempt comes 180 seconds later.
            IsNeedAutoSave = true;
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Callback type used by onClick, onClose and onUpdateLabel; it receives this tab's file.
    /// </summary>
    public delegate void LDrawFileDelegate(LDrawFile file);
}
