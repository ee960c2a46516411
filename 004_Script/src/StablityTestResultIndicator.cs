/*
 * Shows the results of the stability simulation in a tabbed panel that is hidden on Awake. It then
 * shows or hides itself whenever the simulator reports a change. Because the subscriptions are
 * made in Awake while the object is inactive, the panel still receives
 * StabilitySimulator.onChanged and can re-activate itself. Switching tabs reruns the test for that
 * tab, and the close button terminates the simulation.
 */
using UnityEngine;
public class StablityTestResultIndicator : MonoBehaviour
{
    public UIWidget m_Widget_MainWidget;
    public UILabel m_Label_ClutchPowerInfo;
    public UILabel m_Label_ClutchPowerWarnings;
    public UILabel m_Label_ClutchPowerCautions;
    public UILabel m_Label_StablityInfo;
    public UILabel m_Label_DetachedSections;
    public SBTabControl m_TabControl;
    public SBButton m_Button_Close;
    /// <summary>
    /// Starts true so that the first frame the panel is active re-anchors it. Update does not run
    /// while the object is inactive.
    /// </summary>
    private bool m_isNeedUpdateAnchor = true;

    private void initEventHandler()
    {
        // Subscribed in Awake, before the object is deactivated, so these handlers fire even while
        // the panel is hidden. OnDestroy removes the two external subscriptions.
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += UpdateAnchors;

        StabilitySimulator.onChanged += UpdateTestInfo;
        m_TabControl.onActived += HandleActiveTabChanged;
        EventDelegate.Add(m_Button_Close.onClick, HandleClickClose);
    }

    private void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= UpdateAnchors;
        StabilitySimulator.onChanged -= UpdateTestInfo;
    }

    private void Awake()
    {
        gameObject.SetActive(false);
        initEventHandler();
    }

    private void Update()
    {
        if (m_isNeedUpdateAnchor) { UpdateAnchors(); }
    }

    private void HandleActiveTabChanged(int index)
    {
        // Only reruns the test when the user picks a tab other than the one last tested. This also
        // keeps the SetActiveTab call in UpdateTestInfo, which selects LastTestIndex, from
        // starting another run.
        if (StabilitySimulator.Instance.LastTestIndex != index)
        {
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.RunStabilityTest(index);
            }
        }
    }

    private void UpdateTestInfo()
    {
        // Visibility follows IsSimulationOn on every change notification, so ending the simulation
        // hides the panel.
        gameObject.SetActive(StabilitySimulator.Instance.IsSimulationOn);
        if (StabilitySimulator.Instance.IsSimulationOn)
        {
            m_TabControl.SetActiveTab(StabilitySimulator.Instance.LastTestIndex, false);
            m_Label_ClutchPowerInfo.text = StabilitySimulator.Instance.NumOfClutchPowerIssues.ToString() + " clutch power issues";
            m_Label_ClutchPowerWarnings.text = StabilitySimulator.Instance.NumOfClutchPowerWarnings.ToString() + " warnings";
            m_Label_ClutchPowerCautions.text = StabilitySimulator.Instance.NumOfClutchPowerCautions.ToString() + " cautions";
            m_Label_StablityInfo.text = StabilitySimulator.Instance.NumOfStablityIssues.ToString() + " stability issues";
            m_Label_DetachedSections.text = StabilitySimulator.Instance.NumOfDetachedSections.ToString() + " detached sections";
        }
    }

    private void HandleClickClose()
    {
        StabilitySimulator.Instance.TerminateSimulation();
    }

    //call after GUIViewport's bound is changed
    private void UpdateAnchors()
    {
        m_Widget_MainWidget.UpdateAnchors();
        m_isNeedUpdateAnchor = false;
    }
}
