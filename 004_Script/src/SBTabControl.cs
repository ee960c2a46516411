using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of tab buttons (m_ContentList) of which one is checked, and the page it shows. A click or SetActiveTab checks a
/// tab and raises onActived when the tab changes, or always when forced. Index -1 unchecks all
/// tabs and keeps ActivedTabIndex, so the tab can be restored.
/// </summary>
public class SBTabControl : MonoBehaviour
{
    public delegate void IntDelegate(int index);

    public IntDelegate onActived;
    public List<GameObject> m_ContentList = new List<GameObject>();
    // The page each tab shows, where the tabs switch pages (the building palette's insert and replace pages).
    public List<GameObject> m_PageList = new List<GameObject>();
    [SerializeField] int m_ActivedTabIndex;

    public int ActivedTabIndex => m_ActivedTabIndex;

    void Start()
    {
        for (int i = 0; i < m_ContentList.Count; i++)
        {
            int index = i;
            UIButton button = m_ContentList[i].GetComponent<UIButton>();
            if (button != null) EventDelegate.Add(button.onClick, () => SetActiveTab(index));
        }
        SetActiveTab(m_ActivedTabIndex);
    }

    public void SetActiveTab(int index, bool isForceNotify = false)
    {
        for (int i = 0; i < m_ContentList.Count; i++)
        {
            SBButton button = m_ContentList[i].GetComponent<SBButton>();
            if (button != null) button.IsChecked = i == index;
        }
        if (index < 0) return;
        for (int i = 0; i < m_PageList.Count; i++) m_PageList[i].SetActive(i == index);
        bool isChanged = index != m_ActivedTabIndex;
        m_ActivedTabIndex = index;
        if (isChanged || isForceNotify) onActived?.Invoke(index);
    }
}
