/*
 * Keeps the property panel in step with the selection: Awake registers this instance as current
 * and subscribes to the page view's selection event. Each selection change, and each Show, turns
 * on only the panel whose index equals the selected component type's integer value. OnDestroy
 * clears current only if it still points here, so a newer instance stays registered.
 */
using UnityEngine;

/// <summary>
/// The page design's right panel: it shows the property panel of the kind of component selected,
/// m_Panels being indexed by Ins_PageDesign_PageView.SelectingComponentT.
/// </summary>
public class Ins_PageDesign_Properties : MonoBehaviour
{
    public static Ins_PageDesign_Properties current;

    public GameObject[] m_Panels;

    public bool IsHide => !gameObject.activeSelf;

    private void Awake()
    {
        current = this;
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
    }

    private void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
        if (current == this)
            current = null;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        HandleSelectingComponentChanged();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void HandleSelectingComponentChanged()
    {
        // Nothing is switched while no page view exists or the array is unset; a type value past
        // the array's end leaves every panel off.
        if (Ins_PageDesign_PageView.Current == null || m_Panels == null)
            return;
        int selected = (int)Ins_PageDesign_PageView.Current.SelectingComponentType;
        for (int i = 0; i < m_Panels.Length; i++)
        {
            if (m_Panels[i] != null)
                m_Panels[i].SetActive(i == selected);
        }
    }
}
