using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Cysharp.Threading.Tasks;
using Script.Supports.StudioPath;
using UnityEngine;
using Zenject;

/// <summary>
/// The render queue: items still to render and items done, with the reasons the queue is paused
/// (a file being loaded, the instruction maker being open). Bound as a single by
/// RenderManagerInstaller with its two directories. Each frame it starts the first item to do when
/// nothing renders and nothing pauses it.
/// </summary>
public class RenderManager : ITickable
{
    public delegate void VoidDelegate();

    public static RenderManager Instance { get; private set; }

    public List<RenderQueueItem> m_renderQueueToDo = new List<RenderQueueItem>();
    public List<RenderQueueItem> m_renderQueueDone = new List<RenderQueueItem>();

    /// <summary>
    /// The image files the queue is going to write, so two items never write one file.
    /// </summary>
    public List<string> TargetFileNames = new List<string>();

    public event VoidDelegate onChangeQueuePaused;
    public event VoidDelegate onChangeQueueProgress;
    public event VoidDelegate onChangeShouldShowQueueDone;

    public string RenderPresetDirectory { get; }
    public string RenderQueueCachedDataDirectory { get; }

    public bool IsQueuePausedByFileLoad { get; set; }
    public bool IsQueuePausedByInsMode { get; set; }

    private RenderQueueItem m_renderingItem;

    private bool m_isPaused;
    public bool IsPaused
    {
        get { return m_isPaused; }
        private set
        {
            if (m_isPaused == value)
                return;
            m_isPaused = value;
            onChangeQueuePaused?.Invoke();
        }
    }

    private bool m_shouldShowQueueDone;
    /// <summary>
    /// Whether the finished items are still to be shown to the user.
    /// </summary>
    public bool ShouldShowQueueDone
    {
        get { return m_shouldShowQueueDone; }
        set
        {
            if (m_shouldShowQueueDone == value)
                return;
            m_shouldShowQueueDone = value;
            onChangeShouldShowQueueDone?.Invoke();
        }
    }

    public RenderManager(string renderPresetDirectory, string renderQueueCacheDataDirectory)
    {
        RenderPresetDirectory = renderPresetDirectory;
        RenderQueueCachedDataDirectory = renderQueueCacheDataDirectory;
        Directory.CreateDirectory(RenderPresetDirectory);
        Directory.CreateDirectory(RenderQueueCachedDataDirectory);
        Instance = this;
    }

    /// <summary>
    /// The items to do, then the items done.
    /// </summary>
    public List<RenderQueueItem> RenderQueueFullList()
    {
        var list = new List<RenderQueueItem>(m_renderQueueToDo);
        list.AddRange(m_renderQueueDone);
        return list;
    }

    public bool IsExistQueueToDo()
    {
        return m_renderQueueToDo.Count > 0;
    }

    public void PauseQueueByFileLoad()
    {
        IsQueuePausedByFileLoad = true;
        IsPaused = true;
    }

    public void PauseQueueByInsMode()
    {
        IsQueuePausedByInsMode = true;
        IsPaused = true;
    }

    /// <summary>
    /// Resumes only when no reason to pause is left.
    /// </summary>
    public void CheckAndResume_PauseQueueBy()
    {
        if (!IsQueuePausedByFileLoad && !IsQueuePausedByInsMode)
            IsPaused = false;
    }

    public void Tick()
    {
        if (m_renderingItem != null || m_renderQueueToDo.Count == 0 || IsQueuePausedByFileLoad || IsQueuePausedByInsMode)
            return;
        IsPaused = false;
        m_renderingItem = m_renderQueueToDo[0];
        RenderAsync(m_renderingItem).Forget();
    }

    /// <summary>
    /// The item's model is exported as COLLADA into a folder of its own in the queue's cache, beside
    /// the renderer's settings; the photorealistic renderer's binary reads both and writes the image
    /// there, which the item then holds. The item is done either way; once none is left to do, the
    /// queue pauses and shows what it did.
    /// </summary>
    private async UniTaskVoid RenderAsync(RenderQueueItem item)
    {
        string folder = Path.Combine(RenderQueueCachedDataDirectory, Guid.NewGuid().ToString("N"));
        string daeFilePath = Path.Combine(folder, "scene.dae");
        string configFilePath = Path.Combine(folder, "config.json");
        string imageFilePath = Path.Combine(folder, "image.png");
        try
        {
            Directory.CreateDirectory(folder);
            item.QueueItemStatus = RenderStatus.DataExportStarted;
            var cameraInfo = new CameraInformation(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera);
            await BelleMex.Instance.ExportModelAsColladaForEyesightAsync(daeFilePath, item.LDrawFile, item.RenderInfo.config, cameraInfo, false);
            File.WriteAllText(configFilePath, item.RenderInfo.config.ToString());
            item.QueueItemStatus = RenderStatus.RenderStarted;
            using (Process process = Process.Start(new ProcessStartInfo(PhotorealisticRendererBinary.Instance.Path) { ArgumentList = { daeFilePath, configFilePath, imageFilePath } }))
                await process.WaitForExitAsync();
            if (!File.Exists(imageFilePath))
                throw new FileNotFoundException("The renderer wrote no image.", imageFilePath);
            item.CachedTexture = new Texture2D(2, 2);
            item.CachedTexture.LoadImage(File.ReadAllBytes(imageFilePath));
            item.QueueItemStatus = RenderStatus.Finished;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            item.QueueItemStatus = RenderStatus.Canceled;
        }
        m_renderQueueToDo.Remove(item);
        m_renderQueueDone.Add(item);
        m_renderingItem = null;
        if (m_renderQueueToDo.Count == 0)
        {
            IsPaused = true;
            ShouldShowQueueDone = true;
        }
        onChangeQueueProgress?.Invoke();
    }

    /// <summary>
    /// Stops the renders still running when the application quits.
    /// </summary>
    public void terminate()
    {
        IsPaused = true;
        foreach (RenderQueueItem item in m_renderQueueToDo)
        {
            if (item.PovExporter != null && BelleMex.Instance != null && BelleMex.Instance.povExportProcess.ContainsKey(item.PovExporter))
                BelleMex.Instance.KillPovExportProcess(item.PovExporter);
        }
        onChangeQueueProgress?.Invoke();
    }

    /// <summary>
    /// The horizontal field of view, in degrees, that matches a vertical one for an image size.
    /// </summary>
    public static float GetHFov(float verticalFov, int width, int height)
    {
        double halfVertical = verticalFov * 0.5 * Math.PI / 180.0;
        return (float)(2.0 * Math.Atan(Math.Tan(halfVertical) * width / height) * 180.0 / Math.PI);
    }
}
