/*
 * Owns the container that holds the viewports and keeps it sized and populated from Preferences.
 * OnLayoutChanged sets the panel's anchors from the side and bottom panel sizes. reInitViewports
 * rebuilds all viewports when their number changes, and otherwise only renumbers and reconfigures
 * them. Start builds the initial viewports before subscribing to layout signals. Init must have
 * supplied the factory, signal bus and preferences before Start runs.
 */
using System.Collections.Generic;
using Script.StudioZenject.Signals;
using Script.UI_Script.Viewport;
using UnityEngine;
using Zenject;

public class ViewportsPanel : MonoBehaviour
{

    [SerializeField] private GameObject _viewportPrefab;

    private Viewport_Factory _viewportPrefabFactory;
    private SignalBus _signalBus;
    private Preferences _preferences;

    void OnLayoutChanged()
    {
        UIWidget panelWidget = GetComponent<UIWidget>();
        LayoutInfo layoutInfo = _preferences.LayoutInfo;

        panelWidget.leftAnchor.absolute = layoutInfo.LeftWidth;
        // The right anchor is measured inward from the right edge, so the width is negated. For
        // example, LeftWidth 200 and RightWidth 300 give offsets 200 and -300.
        panelWidget.rightAnchor.absolute =  - layoutInfo.RightWidth;
        panelWidget.bottomAnchor.absolute = layoutInfo.BottomHeight;

        // Sends UpdateAnchors to this object and all its children, so the viewports inside
        // re-anchor to the new bounds.
        panelWidget.BroadcastMessage("UpdateAnchors");
    }

    void OnViewportsLayoutChanged()
    {
        reInitViewports();
    }

    void reInitViewports()
    {
        ViewportsLayoutInfo newLayout = _preferences.ViewportsLayoutInfo;

        // A rebuild happens only when the number of viewports differs. An unchanged count keeps
        // the existing viewports and their cameras.
        if (transform.childCount != newLayout.NumOfViewport)
        {
            OrbitControl currentOrbitControl = (ViewportsManager.Instance.CurrentViewport != null ? ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl : null);

            // The old camera states are captured by list position before the list is cleared, so
            // they can be copied onto the new viewports.
            List<OrbitControl> orbitControls = new List<OrbitControl>();
            foreach (var viewport in ViewportsManager.Instance.ViewportList)
            {
                orbitControls.Add(viewport.ViewportCameraRig.OrbitControl);
            }

            ViewportsManager.Instance.ViewportList.Clear();

            for (int index = 0; index < transform.childCount; index++)
            {
                // Destroy is deferred to the end of the frame, so the old children are still
                // present while the new ones are added below.
                Destroy(transform.GetChild(index).gameObject);
            }

            Camera UICam = transform.parent.Find("Camera_UI").GetComponent<Camera>();

            for (int localIndex = 0; localIndex < newLayout.NumOfViewport && localIndex < 4; localIndex++) // Do not create more than four viewports.
            {
                GameObject viewportObj = _viewportPrefabFactory.Create(_viewportPrefab).gameObject;

                Script.UI_Script.Viewport.Viewport viewport = viewportObj.GetComponent<Script.UI_Script.Viewport.Viewport>();
                viewport.LocalIndex = localIndex;

                viewportObj.transform.SetParent(transform);
                ViewportCameraRig rig = viewport.GetComponentInChildren<ViewportCameraRig>();
                rig.UIViewport.sourceCamera = UICam;
                viewportObj.name = "Viewport";

                // New viewport i copies the orbit state of old viewport i. Any extra viewport
                // copies the previously current one. For example, going from 1 to 3 viewports,
                // viewport 0 copies the old viewport 0, and viewports 1 and 2 copy the old current
                // one.
                if (localIndex < orbitControls.Count)
                {
                    rig.OrbitControl.apply(orbitControls[localIndex]);
                }
                else if (currentOrbitControl != null)
                {
                    rig.OrbitControl.apply(currentOrbitControl);
                }

                ViewportsManager.Instance.ViewportList.Add(viewport);
                // Each iteration overwrites this, so the last viewport created ends up as current.
                ViewportsManager.Instance.CurrentViewport = viewport;
            }
        }
        else
        {
            reConfigureViewports();
        }
    }

    void reConfigureViewports()
    {
        Script.UI_Script.Viewport.Viewport[] viewports = gameObject.GetComponentsInChildren<Script.UI_Script.Viewport.Viewport>();
        int localIndex = 0;

        foreach (var viewport in viewports)
        {
            if (viewport.LocalIndex != -1) // for just-deleted viewport after reInitViewport()
            {
                // Surviving viewports are renumbered 0, 1, 2… in hierarchy order before each is
                // reconfigured.
                viewport.LocalIndex = localIndex++;
                viewport.reConfigure();
            }
        }

    }

    void Start()
    {
        //for init, generate viewport according to existing viewport information
        reInitViewports();

        // Subscribing after the initial build means this build cannot be triggered a second time
        // by the signal.
        _signalBus.Subscribe<ViewportLayoutChangedSignal>(OnViewportsLayoutChanged);
        _preferences.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        _preferences.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;

        OnLayoutChanged();
    }

    void OnDestroy()
    {
        _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(OnViewportsLayoutChanged);
        _preferences.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        _preferences.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
    }

    /// <summary>
    /// Post-inject from Zenject
    /// </summary>
    [Inject]
    public void Init(Viewport_Factory viewportPrefabFactory, SignalBus signalBus, Preferences preferences)
    {
        // Start and OnDestroy use these fields, so injection must happen before Start.
        this._viewportPrefabFactory = viewportPrefabFactory;
        this._signalBus = signalBus;
        this._preferences = preferences;
    }

}
