/*
 * Full-screen overlay that switches between home content and model-detail content. Awake attaches
 * it under the PanelForOverlay object and publishes it as Current. Start wires the close button
 * and keyboard shortcuts, shows the version and fires the open signal. Closing destroys the
 * object; OnDestroy unhooks handlers, hides the shadow overlay and fires the closed signal.
 */
using System.Collections.Generic;
using Studio.NorveVik.Models.Gallery;
using Script.StudioZenject.Signals;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class HomeScreen : MonoBehaviour
{
    public enum ModeT
    {
        Home,
        ModelDetail
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no home screen exists.
    /// </summary>
    public static HomeScreen Current;
    [SerializeField] private SBButton _button_Close;
    [SerializeField] private GameObject _gameObject_Contents_Home;
    [SerializeField] private GameObject _gameObject_Contents_ModelDetail;
    [SerializeField] private UILabel _versionLabel;
    private BelleMex _belleMex;
    private LocalRepository _localRepository;
    private ModeT _mode;
    private OverlayShadowPanelRoot _overlayShadowPanelRoot;
    private TabbarManager _tabbarManager;
    private SignalBus _signalBus;

    /// <summary>
    /// Setting the same mode again does nothing; a new mode activates only the matching content
    /// object.
    /// </summary>
    public ModeT Mode
    {
        get { return _mode; }
        set
        {
            if (_mode == value)
                return;

            _mode = value;
            UpdateContentsForMode();
        }
    }

    public UserModelDetail CurrentModelDetail { get; set; }

    public UserModel CurrentModelBasic { get; set; }

    private void UpdateContentsForMode()
    {
        _gameObject_Contents_ModelDetail.SetActive(Mode == ModeT.ModelDetail);
        _gameObject_Contents_Home.SetActive(Mode == ModeT.Home);
    }

    /// <summary>
    /// With createNewModelIfNecessary true, an empty model is created first when there is no tab
    /// bar or no file is open.
    /// </summary>
    public void HandleClose(bool createNewModelIfNecessary = true)
    {
        if (createNewModelIfNecessary)
        {
            if ((Tabbar.Current == null || _tabbarManager.OpenedLDrawFileList.Count == 0))
            {
                _belleMex.newEmptyModel();
            }
        }

        Destroy(gameObject);
    }

    private void HandleOnKey(KeyCode keyCode)
    {
        if (KeyboardShortCutManager.current != null)
        {
            // Maps the key to a shortcut through the shortcut manager; nothing happens when no
            // manager exists.
            var item = KeyboardShortCutManager.current.GetShortcutItem(keyCode);
            ExecuteShortcut(item);
        }
    }

    private void ExecuteShortcut(KeyboardShortcutItemT shortcut)
    {
        switch (shortcut)
        {
            case KeyboardShortcutItemT.New:
                // Creates the model here and closes with false so HandleClose does not create a
                // second empty model.
                BelleMex.Instance.newEmptyModel();
                Current.HandleClose(false);
                break;

            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null)
                {
                    // Passes the menu handler a delegate that destroys this screen.
                    MenuHandler.Current.handleMenuSelection("Open File",
                        new MenuHandler.VoidDelegator(delegate { Destroy(gameObject); }), true);
                }

                break;

            case KeyboardShortcutItemT.CloseCurrentTab:
                HandleClose();
                break;
        }
    }

    private void InitComponents()
    {
        VersionInfoForClient versionData = _localRepository.getVersionInfo();
        // Shows "v" plus the display version, or "vnull" when no version info is available.
        string text = "v" + (versionData != null ? versionData.version.ToStringForDisplay() : "null");
        _versionLabel.text = text;
        UpdateContentsForMode();
    }

    private void InitEventHandler()
    {
        EventDelegate.Add(_button_Close.onClick, delegate() { HandleClose(); });
        KeyboardShortCutManager.onKey += HandleOnKey;
    }

    void Awake()
    {
        // Needs an object named PanelForOverlay in the scene, and the drag area is limited to the
        // first UIRoot's panel.
        transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        var itemList = transform.GetComponent<UIDragObject>();
        itemList.restrictWithinPanel = true;
        itemList.contentRect = GetComponent<UIWidget>();
        itemList.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        Current = this;
    }

    void Start()
    {
        InitEventHandler();
        InitComponents();
        _signalBus.Fire<HomeScreenOpenSignal>();
        _overlayShadowPanelRoot.Show(10000, null, false);
    }

    private void OnDestroy()
    {
        Current = null;
        EventDelegate.Remove(_button_Close.onClick, delegate() { HandleClose(); });
        _overlayShadowPanelRoot.Hide();
        _signalBus.Fire<HomeScreenClosedSignal>();
        KeyboardShortCutManager.onKey -= HandleOnKey;
    }

    /// <summary>
    /// Zenject method injection of the editor, tab and signal services used by the handlers above.
    /// </summary>
    [Inject]
    public void Init(BelleMex belleMex, TabbarManager tabbarManager, LocalRepository localRepository,
        SignalBus signalBus, OverlayShadowPanelRoot overlayShadowPanelRoot)
    {
        _belleMex = belleMex;
        _tabbarManager = tabbarManager;
        _localRepository = localRepository;
        _signalBus = signalBus;
        _overlayShadowPanelRoot = overlayShadowPanelRoot;
    }
}
