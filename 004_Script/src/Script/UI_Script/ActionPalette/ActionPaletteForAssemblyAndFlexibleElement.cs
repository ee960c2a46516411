/*
 * Two buttons placed beside one selected part: one enters assembly editing, the other activates a
 * flexible brick. Awake captures the first selected part, so Zenject must already have injected
 * _selectionManager, and the selection must be non-empty or First throws. Start resolves the
 * cameras, wires the clicks and the close triggers, and shows only the buttons matching the part's
 * flags. Update then moves them to one corner of the part on screen each frame, and OnDestroy
 * removes the hooks and raises OnDestroyed.
 */
using System;
using System.Linq;
using Script.UI_Script.Viewport;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using Script.StudioZenject.Signals;

namespace Script.UI_Script.ActionPalette
{
    public class ActionPaletteForAssemblyAndFlexibleElement : MonoBehaviour, IActionPaletteForAssemblyAndFlexibleElement
    {
        public event Action OnDestroyed;
    
        private void Awake()
        {
            transform.localScale = Vector3.one;
            transform.position = ViewportsManager.Instance.CurrentViewport.transform.position;

            _targetPart = _selectionManager.SelectingList.First();
        }
    
        /// <summary>
        /// DestroyImmediate runs OnDestroy, removing the hooks, before the click handler returns.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Bounds vertex 3 is mapped through the sub-model parent matrix into world space,
        /// projected to the screen by the viewport camera, and placed in the UI camera's world. The
        /// z is zeroed to keep the buttons on the UI plane, and both buttons share this position.
        /// </summary>
        private void Reposition()
        {
            var worldPosition3 =
                _subModelEditingManager.ParentCombinedTransformMatrix.MultiplyPoint3x4(_targetPart.getBoundsVertices()[3]);
            var worldPosition2 = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(worldPosition3));
            worldPosition2.z = 0;

            _assemblyButton_GameObject.transform.position = worldPosition2;
            _flexibleButton_GameObject.transform.position = worldPosition2;
        }

        /// <summary>
        /// Set once from Start, so a later change to the part's flags does not update the buttons.
        /// </summary>
        private void UpdateChildGameObjectState()
        {
            _assemblyButton_GameObject.SetActive(_targetPart.Model.IsAssembly);
            _flexibleButton_GameObject.SetActive(_targetPart.Model.IsFlexibleBrick);
        }

        private void HandleViewportChanged()
        {
            //exit sub model mode or whatever view like screenshot
            Destroy(gameObject);
        }

        private void InitEventListener()
        {
            // Both clicks act on the part captured in Awake, not on the current selection, and
            // then close the palette.
            _assemblyButton_UIEventListener.onClick += obj =>
            {
                _belleMexWrapper.EditAssemblyBrick(_targetPart, true);
                Destroy();
            };
            _flexibleButton_UIEventListener.onClick += obj =>
            {
                _belleMexWrapper.ActivateFlexibleBrick(_targetPart, true);
                Destroy();
            };

            // Clearing the selection closes the buttons through Destroy.
            EventDelegate.Add(_selectionManager.onCleared, Destroy);
            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
        }

        private void InitChildComponents()
        {
            _parentViewport = ViewportsManager.Instance.CurrentViewport;
            // Uses the same camera choice as ActionPalette: the first NGUI UICamera and the
            // current viewport's raycast camera.
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _worldCamera = _parentViewport.ViewportCameraRig.RaycastCamera;
        }

        private void Start()
        {
            InitChildComponents();
            InitEventListener();
            UpdateChildGameObjectState();
        }

        private void Update()
        {
            Reposition();
        }

        private void OnDestroy()
        {
            EventDelegate.Remove(_selectionManager.onCleared, Destroy);
            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            OnDestroyed?.Invoke();
        }
    
        private BelleMexWrapper _belleMexWrapper;

        [FormerlySerializedAs("_assemblyButton_Go")] [SerializeField]
        private GameObject _assemblyButton_GameObject;

        [FormerlySerializedAs("_flexibleButton_Go")] [SerializeField]
        private GameObject _flexibleButton_GameObject;

        [SerializeField]
        private UIEventListener _assemblyButton_UIEventListener;

        [SerializeField]
        private UIEventListener _flexibleButton_UIEventListener;

        private Viewport.Viewport _parentViewport;
        /// <summary>
        /// The first selected part when Awake ran; it is kept for the palette's whole life.
        /// </summary>
        private LDrawPart _targetPart;
        private Camera _uiCamera;

        private Camera _worldCamera;

        private SelectionManager _selectionManager;
        private SubModelEditingManager _subModelEditingManager;
        private SignalBus _signalBus;
        
        /// <summary>
        /// Zenject calls this to fill the fields that Awake, Start and the click handlers read.
        /// </summary>
        [Inject]
        public void Init(
            BelleMexWrapper belleMexWrapper,
            SelectionManager selectionManager,
            SubModelEditingManager subModelEditingManager,
            SignalBus signalBus
            )
        {
            _belleMexWrapper = belleMexWrapper;
            _selectionManager = selectionManager;
            _subModelEditingManager = subModelEditingManager;
            _signalBus = signalBus;
        }
    }
}
