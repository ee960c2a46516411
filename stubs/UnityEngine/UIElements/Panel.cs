// Stand-in for Unity's UI Toolkit: a panel per PanelSettings holds the documents' trees, their focus, and a layout pass after
// each frame's LateUpdate that sends GeometryChangedEvent; UIDocument builds its tree from its VisualTreeAsset. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }

    public class PanelSettings : ScriptableObject
    {
        public PanelScaleMode scaleMode;
        public float scale = 1f;
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
    }

    public class FocusController
    {
        public Focusable focusedElement { get; internal set; }

        internal void SwitchFocus(Focusable element)
        {
            var old = focusedElement;
            if (old == element) {
                return;
            }
            if (old != null) {
                using var e = FocusOutEvent.GetPooled();
                e.relatedTarget = element;
                old.SendEvent(e);
            }
            focusedElement = element;
            if (element != null) {
                using var e = FocusInEvent.GetPooled();
                e.relatedTarget = old;
                element.SendEvent(e);
            }
        }
    }

    sealed class Panel : IPanel
    {
        static readonly List<Panel> s_Panels = new();

        readonly PanelSettings m_Settings;

        // A panel left without elements is dropped; For makes a new one when its settings are used again.
        static Panel() => EngineLoop.LateUpdate += () => {
            s_Panels.RemoveAll(p => p.visualTree.childCount == 0);
            s_Panels.ToList().ForEach(p => p.Layout());
        };

        Panel(PanelSettings settings)
        {
            m_Settings = settings;
            visualTree = new VisualElement { m_Fill = true, m_Panel = this };
        }

        public VisualElement visualTree { get; }
        public FocusController focusController { get; } = new FocusController();
        // Read through reflection by the views (VisualElementUtility.GetScale).
        float scale => m_Settings != null ? m_Settings.scale : 1f;

        internal static Panel For(PanelSettings settings)
        {
            var panel = s_Panels.Find(p => ReferenceEquals(p.m_Settings, settings));
            if (panel == null) {
                s_Panels.Add(panel = new Panel(settings));
            }
            return panel;
        }

        // Detach events go out while the element is still in the old panel, attach events once it is in the new one.
        internal static void SetPanel(VisualElement ve, Panel panel)
        {
            if (ve.m_Panel != null) {
                if (ve.m_Panel.focusController.focusedElement == ve) {
                    ve.m_Panel.focusController.focusedElement = null;
                }
                ve.SendEvent(DetachFromPanelEvent.GetPooled());
            }
            ve.m_Panel = panel;
            ve.m_LaidOut = false;
            if (panel != null) {
                ve.SendEvent(AttachToPanelEvent.GetPooled());
            }
            foreach (var child in ve.m_Children.ToArray()) {
                SetPanel(child, panel);
            }
        }

        // Elements whose layout changed since the last pass, or that were never laid out in this panel, get GeometryChangedEvent.
        void Layout()
        {
            var elements = new List<VisualElement>();
            UQueryExtensions.Collect(visualTree, elements);
            foreach (var ve in elements) {
                if (ve.m_Panel != this) {
                    continue;
                }
                ve.OnLayout();
                var rect = ve.layout;
                if (ve.m_LaidOut && rect == ve.m_LastLayout) {
                    continue;
                }
                using var e = GeometryChangedEvent.GetPooled();
                e.oldRect = ve.m_LastLayout;
                e.newRect = rect;
                ve.m_LastLayout = rect;
                ve.m_LaidOut = true;
                ve.SendEvent(e);
            }
        }
    }

    public class UIDocument : MonoBehaviour
    {
        sealed class Root : TemplateContainer
        {
            public float sortingOrder;
        }

        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] VisualTreeAsset sourceAsset;
        [SerializeField] float m_SortingOrder;
        Root m_Root;

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set {
                m_PanelSettings = value;
                if (m_Root?.panel != null) {
                    Attach();
                }
            }
        }

        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set {
                sourceAsset = value;
                if (m_Root != null) {
                    m_Root.Clear();
                    sourceAsset?.CloneTree(m_Root);
                }
            }
        }

        public float sortingOrder
        {
            get => m_SortingOrder;
            set {
                m_SortingOrder = value;
                if (m_Root?.panel != null) {
                    Attach();
                }
            }
        }

        // Built on first use (or OnEnable): a root filling the panel, holding a clone of the VisualTreeAsset.
        public VisualElement rootVisualElement
        {
            get {
                if (m_Root == null) {
                    m_Root = new Root { m_Fill = true };
                    Attach();
                    visualTreeAsset = sourceAsset;
                }
                return m_Root;
            }
        }

        // Places the root in its panel among the other documents' roots, lowest sortingOrder first.
        void Attach()
        {
            var tree = Panel.For(m_PanelSettings).visualTree;
            m_Root.sortingOrder = m_SortingOrder;
            tree.hierarchy.Insert(tree.m_Children.Count(c => c != m_Root && c is Root r && r.sortingOrder <= m_SortingOrder), m_Root);
        }

        void OnEnable()
        {
            if (m_Root == null) {
                _ = rootVisualElement;
            }
            else {
                Attach();
            }
        }

        void OnDisable() => m_Root?.RemoveFromHierarchy();
    }
}
