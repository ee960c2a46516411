/*
 * Shows a "N item(s) hidden" label with a Show All button over the viewport, and makes it
 * invisible via alpha when nothing is hidden. Zenject's Init supplies the loaded-file service and
 * signal bus, which Start needs for its subscriptions. Model, visibility and submodel events only
 * set a dirty flag. Update then recounts at most once per frame, and only once the active model is
 * fully loaded, so changes made during loading are applied afterwards. OnDestroy removes every
 * subscription Start made.
 */
using System.Linq;
using Script.Services;
using UnityEngine;
using Zenject;

/// <summary>
/// Displays a viewport status indicator that appears when brick are hidden.
/// </summary>
public class ViewportIndicator : MonoBehaviour
{
    private UILabel labelHiddenPart;
    private UIButton btnHiddenPartShowAll;
    private GameObject hideIndicator_go;
    private UIWidget uiWidget;
    /// <summary>
    /// m_isNeedUpdate starts false, so the indicator stays invisible until the first change event
    /// arrives.
    /// </summary>
    private bool m_isNeedUpdateAnchor = true, m_isNeedUpdate;
    private ILoadedFileService _loadedFileService;
    private SignalBus _signalBus;

    private void SetIsNeedUpdateTrue()
    {
        m_isNeedUpdate = true;
    }

    private void HandleNeedUpdateSignal()
    {
        m_isNeedUpdate = true;
    }

    private void SelectableHidingService_SelectableHiddenStateChanged(System.Collections.Generic.IEnumerable<ISelectable> selectables)
    {
        m_isNeedUpdate = true;
    }

    private void getComponents()
    {
        hideIndicator_go = transform.gameObject;
        uiWidget = hideIndicator_go.transform.GetComponent<UIWidget>();
        labelHiddenPart = hideIndicator_go.transform.Find("label").GetComponent<UILabel>();
        btnHiddenPartShowAll = hideIndicator_go.transform.Find("ShowAll").GetComponent<UIButton>();
        // Invisible by alpha rather than deactivation, so the object keeps running Update and
        // receiving events.
        uiWidget.alpha = 0f;
    }

    private void initEventHandler()
    {
        EventDelegate.Add(btnHiddenPartShowAll.onClick, OnClickHiddenPartShowAll);
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += UpdateAnchors;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged += SetIsNeedUpdateTrue;
        _loadedFileService.ActiveModelChanged += SetIsNeedUpdateTrue;

        Script.Services.SelectableHidingService.Instance.SelectableHiddenStateChanged += SelectableHidingService_SelectableHiddenStateChanged; //Mantis 28423
        _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PrimitivesAddedSignal>(HandleNeedUpdateSignal);
        _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PrimitivesRemovedSignal>(HandleNeedUpdateSignal);
        _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PrimitivesVisibilityChangedSignal>(HandleNeedUpdateSignal);
    }

    private void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= UpdateAnchors;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged -= SetIsNeedUpdateTrue;

        // The unsubscribe is guarded by BelleMex.Instance, not by the service itself, so it is
        // skipped during teardown once BelleMex is gone.
        if (BelleMex.Instance != null)
        {
            _loadedFileService.ActiveModelChanged -= SetIsNeedUpdateTrue;
        }

        if (Script.Services.SelectableHidingService.Instance != null)
        {
            Script.Services.SelectableHidingService.Instance.SelectableHiddenStateChanged -= SelectableHidingService_SelectableHiddenStateChanged; //Mantis 28423
        }
        // TryUnsubscribe does not throw when the handler was never subscribed, for example if the
        // object is destroyed before Start ran.
        _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PrimitivesAddedSignal>(HandleNeedUpdateSignal);
        _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PrimitivesRemovedSignal>(HandleNeedUpdateSignal);
        _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PrimitivesVisibilityChangedSignal>(HandleNeedUpdateSignal);
    }

    private void Awake()
    {
        getComponents();
    }

    private void Start()
    {
        initEventHandler();
    }

    private void Update()
    {
        // The flag is cleared only when the recount actually runs. A change reported while loading
        // is therefore kept until the model finishes loading.
        if (m_isNeedUpdate && _loadedFileService.LoadedFile != null && _loadedFileService.LoadedFile.ActiveModel.IsFullyLoaded)
        {
            m_isNeedUpdate = false;
            OnChangeHiddenPart();
        }

        if (m_isNeedUpdateAnchor) { UpdateAnchors(); }
    }

    private void OnChangeHiddenPart()
    {
        // The total counts hidden parts plus hidden reference images. For example, 2 hidden parts
        // and 1 hidden image give 3 and the label "3 items hidden", while a total of 1 gives "1
        // item hidden".
        var hiddenPartCount = TabbarManager.Instance.getNumberOfHiddenParts();;

        //Mantis 25715
        hiddenPartCount += _loadedFileService.LoadedFile.ReferenceImages.Count(img => img.IsHidden); //Consider hidden reference images;

        if (hiddenPartCount == 0)
        {
            uiWidget.alpha = 0f;
            return;
        }

        var strText = "";
        switch (hiddenPartCount)
        {
            case 0:
                break;

            case 1:
                strText += hiddenPartCount.ToString() + " item hidden";
                break;

            default:
                strText += hiddenPartCount.ToString() + " items hidden";
                break;
        }

        labelHiddenPart.text = strText;
        uiWidget.alpha = 1;
    }

    private void OnClickHiddenPartShowAll()
    {
        // Passes null to HandleShowAll.
        MenuHandler.Current.HandleShowAll(null);
    }

    //call after GUIViewport's bound is changed
    private void UpdateAnchors()
    {
        uiWidget.UpdateAnchors();
        m_isNeedUpdateAnchor = false;
    }


    /// <summary>
    /// Post-inject from Zenject
    /// </summary>
    [Inject]
    public void Init(ILoadedFileService loadedFileService, SignalBus signalBus)
    {
        this._signalBus = signalBus;
        this._loadedFileService = loadedFileService;
    }
}
