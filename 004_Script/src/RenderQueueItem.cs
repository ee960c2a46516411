/*
 * Holds one render job: either a RenderInfo or a PovExporter, the LDraw input, progress flags and
 * a cached texture. Every status change is reported to a single onChangeStatus callback.
 */
using UnityEngine;

public class RenderQueueItem
{
  public RenderInfo RenderInfo { get; set; }
  public PovExporter PovExporter { get; set; }

  public LDrawFile LDrawFile { get; set;  }
  public string LDrawFilePath { get; set; }
  
  public delegate void OnChangeStatusDelegate(bool shouldFlush);
  /// <summary>
  /// A plain delegate field, so assigning it with = replaces any earlier listener.
  /// </summary>
  public OnChangeStatusDelegate onChangeStatus;
  
  public bool IsLdrawCopied = false;
  
  public bool IsRenderInputFormatCreated = false;

  public Texture2D CachedTexture { get; set; }

  RenderStatus m_queueItemStatus;

  public RenderStatus QueueItemStatus {
    get { return m_queueItemStatus; }
    // Setting the property always reports with shouldFlush true; SetQueueItemStatus lets the
    // caller choose.
    set {
      m_queueItemStatus = value;
      if (onChangeStatus != null)
        onChangeStatus(true);
    }
  }

  public void SetQueueItemStatus(RenderStatus status, bool shouldFlush) {
    m_queueItemStatus = status;
    if (onChangeStatus != null)
      onChangeStatus(shouldFlush);
  }

  public delegate void VoidDelegate();

  /// <summary>
  /// Each public constructor chains here and then sets exactly one of RenderInfo or PovExporter,
  /// nulling the other.
  /// </summary>
  private RenderQueueItem() {
    LDrawFile = null;
    LDrawFilePath = null;
  }

  public RenderQueueItem(RenderInfo info) : this() {
    RenderInfo = info;
    PovExporter = null;
  }

  public RenderQueueItem(PovExporter povExporter) : this() {
    RenderInfo = null;
    PovExporter = povExporter;
  }

  /// <summary>
  /// Returns POVRayWithBackground only when a RenderInfo exists and its config is animated;
  /// PovExporter-based items always give POVRay.
  /// </summary>
  public RenderPref.RendererT RendererType {
    get {
      if (RenderInfo != null)
        return RenderInfo.config.IsAnim ? RenderPref.RendererT.POVRayWithBackground : RenderPref.RendererT.POVRay;
      return RenderPref.RendererT.POVRay;
    }
  }
}
