/*
 * A MonoBehaviour around a UIDocument that hosts one view's visual tree. Populate assigns the tree
 * asset and applies scaling, and while the component is enabled, Update reapplies scaling whenever
 * the screen size changes. Custom scaling is written to a private copy of the original
 * PanelSettings, which leaves the shared asset unchanged. OnEnable and OnDestroy are exposed as
 * the VisualTreeReloaded and ViewDestroyed events.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Infohazard.Core;

namespace Studio.UI
{
    public class ViewRoot : MonoBehaviour, IViewRoot
    {
        public event System.Action VisualTreeReloaded;
        public event System.Action ViewDestroyed;

        [SerializeField] private UIDocument _uiDocument;
        private PanelSettings _originalPanelSettings;
        private PanelSettings _copyPanelSettings;
        private Vector2 _lastScreenSize;

        [SerializeField, Expandable(false, null, true, false, typeof(IViewScaler))]
        private Object _viewScaler;

        public float SortingOrder { get => _uiDocument.sortingOrder; set => _uiDocument.sortingOrder = value; }
        public VisualElement RootVisualElement => _uiDocument.rootVisualElement;
        /// <summary>
        /// After the GameObject is destroyed, Unity's overloaded equality makes the UIDocument
        /// compare equal to null.
        /// </summary>
        public bool IsDestroyed => _uiDocument == null;

        public void Populate(VisualTreeAsset visualTreeAsset)
        {
            _uiDocument.visualTreeAsset = visualTreeAsset;
            UpdateScale();
        }

        private void UpdateScale()
        {
            if (_viewScaler as IViewScaler is { } viewScaler
                && viewScaler.CalculateCustomScaleFactor(out float scale, out PanelScaleMode scaleMode))
            {
                // The copy is made once and reused. This relies on Awake having captured the
                // original settings first.
                if (!_copyPanelSettings)
                    _copyPanelSettings = Instantiate(_originalPanelSettings);

                _copyPanelSettings.scaleMode = scaleMode;
                _copyPanelSettings.scale = scale;
                _uiDocument.panelSettings = _copyPanelSettings;
            }
            else
            {
                // When there is no scaler, or the scaler reports no custom scale, the document
                // goes back to the original settings.
                _uiDocument.panelSettings = _originalPanelSettings;
            }

            // The screen size is recorded so that Update only recomputes scaling after a change.
            _lastScreenSize = new Vector2(Screen.width, Screen.height);
        }

        private void Update()
        {
            if (_lastScreenSize.x != Screen.width || _lastScreenSize.y != Screen.height)
                UpdateScale();
        }

        private void Awake()
        {
            _originalPanelSettings = _uiDocument.panelSettings;
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        private void OnEnable()
        {
            // This lets listeners such as ViewBase read RootVisualElement again when the object is
            // re-enabled.
            VisualTreeReloaded?.Invoke();
        }

        private void OnDestroy()
        {
            ViewDestroyed?.Invoke();
        }
    }
}
