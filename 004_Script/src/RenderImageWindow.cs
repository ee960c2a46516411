using Script.Services;
using UnityEngine;

/// <summary>
/// The render image window; one is open at a time, and close or Escape ends it; its render button puts
/// the model in the render queue and closes it. AddToQueue puts the loaded model in the render queue
/// with the render preferences as they stand.
/// </summary>
public class RenderImageWindow : MonoBehaviour
{
    public static RenderImageWindow current;

    [SerializeField] UIEventListener eventListenerClose;
    [SerializeField] UIEventListener eventListenerRender;

    public static RenderImageWindow Instantiate()
    {
        if (current == null) current = YesNoWindow.OpenWindow<RenderImageWindow>("UI Elements/RenderImageWindow");
        return current;
    }

    public static void AddToQueue()
    {
        LDrawFile file = LoadedFileService.Instance?.LoadedFile;
        if (file == null || RenderManager.Instance == null) return;
        KOGRendererConfig config = new KOGRendererConfig();
        RenderPref.Instance.FlushToKOGConfig(config);
        RenderManager.Instance.m_renderQueueToDo.Add(new RenderQueueItem(new RenderInfo(config)) { LDrawFile = file, LDrawFilePath = file.FilePath });
    }

    void Start()
    {
        if (eventListenerClose != null) eventListenerClose.onClick += obj => Close();
        if (eventListenerRender != null) eventListenerRender.onClick += obj => { AddToQueue(); Close(); };
    }

    void OnKey(KeyCode key)
    {
        if (key == KeyCode.Escape) Close();
    }

    void Close()
    {
        current = null;
        YesNoWindow.CloseWindow(gameObject);
    }
}
