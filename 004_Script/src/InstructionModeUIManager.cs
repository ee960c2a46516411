using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches the instruction maker between the step editor and the page design, showing the root of
/// the one in use. It also keeps the build mode's outline setting, put back on leaving.
/// </summary>
public class InstructionModeUIManager : MonoBehaviour
{
    public enum ModeT
    {
        StepEditor,
        PageDesign
    }

    public static List<EventDelegate> onModeChanged = new List<EventDelegate>();
    public static InstructionModeUIManager Current;

    [SerializeField] private GameObject _stepEditorRoot;
    [SerializeField] private GameObject _pageDesignRoot;

    public bool m_useOutlineEdgeOnBuildMode;

    private ModeT m_mode = ModeT.StepEditor;

    public ModeT PrevMode { get; private set; }

    /// <summary>
    /// Shows the parts of earlier steps faded while steps are edited.
    /// </summary>
    public bool UseGhostModeInBuildingSteps { get; set; } = true;

    public ModeT Mode
    {
        get => m_mode;
        set
        {
            if (m_mode == value)
                return;
            PrevMode = m_mode;
            m_mode = value;
            ApplyMode();
        }
    }

    private void Awake()
    {
        Current = this;
        m_useOutlineEdgeOnBuildMode = Preferences.Instance.Appearance.OutlineEdge.Value;
    }

    private void Start()
    {
        PrevMode = m_mode;
        ApplyMode();
    }

    private void OnDestroy()
    {
        if (Current == this)
            Current = null;
    }

    private void ApplyMode()
    {
        if (_stepEditorRoot != null)
            _stepEditorRoot.SetActive(m_mode == ModeT.StepEditor);
        if (_pageDesignRoot != null)
            _pageDesignRoot.SetActive(m_mode == ModeT.PageDesign);
        EventDelegate.Execute(onModeChanged);
    }
}
