using UnityEngine;

/// <summary>
/// Moves a window under a named overlay panel so it draws at that layer's depth, and keeps its drag
/// inside the root panel.
/// </summary>
public class ParentWindowToOverlayDepth : MonoBehaviour
{
    /// <summary>
    /// UIDrag component of window with title bar to parent to overlay depth.
    /// </summary>
    [SerializeField]
    private UIDragObject uiDragObject;

    /// <summary>
    /// UIWidget component of window with title bar to parent to overlay depth.
    /// </summary>
    [SerializeField]
    private UIWidget uiWidget;

    /// <summary>
    /// Name of OverlayDepth GameObject to parent to.
    /// </summary>
    [SerializeField, Tooltip("Name of OverlayDepth GameObject to parent to.")]
    private OverlayDepth overlayDepthName;

    /// <summary>
    /// Overlay panel depth
    /// </summary>
    enum OverlayDepth
    {
        /// <summary>
        /// The member names are used as GameObject names to look up, so renaming them changes which
        /// object is found.
        /// </summary>
        PanelForOverlay = 0,
        PanelForOverlayDepth1
    };

    private string OverlayPanelName => overlayDepthName.ToString();

    /// <summary>
    /// When fields are left empty, the drag handle is taken from this object first, then a child
    /// named "Title", then any child.
    /// </summary>
    protected void Awake()
    {
        // uiDragObject lookup/search routines if necessary

        if (uiDragObject == null)
        {
            uiDragObject = GetComponent<UIDragObject>();
        }

        if (uiDragObject == null)
        {
            var title = transform.Find("Title");

            if (title)
            {
                uiDragObject = title.GetComponent<UIDragObject>();
            }
        }

        if (uiDragObject == null)
        {
            uiDragObject = GetComponentInChildren<UIDragObject>();
        }

        // uiWidget lookup/search routines if necessary

        if (uiWidget == null)
        {
            uiWidget = GetComponent<UIWidget>();
        }
    }

    protected void Start()
    {
        GameObject panelForOverlay = GameObject.Find(OverlayPanelName);
        Transform goTransform = gameObject.transform;

        if (panelForOverlay != null)
        {
            // Reparenting happens in Start, so scale and position are reset afterwards whether or
            // not the panel was found.
            goTransform.SetParent(panelForOverlay.transform);
        }
        else
        {
            Debug.Log("Could not find OverlayPanel GameObject named " + OverlayPanelName + " in the scene to parent to.");
        }

        goTransform.localScale = Vector3.one;
        goTransform.localPosition = Vector3.zero;

        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = uiWidget;
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
    }
}
