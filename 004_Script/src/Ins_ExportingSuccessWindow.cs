/*
 * Shows a modal window after an export. Instantiate loads the prefab, puts it under the
 * PanelForOverlay object when that exists and resets its scale and position. Start adds the
 * PopUpDialog tag filter and shows the overlay shadow, and OnDestroy undoes both, so they last
 * exactly as long as the window. Both buttons go through Close.
 */
using UnityEngine;

/// <summary>
/// Tells that the export finished; onSubmit gets true when the user asks to open the folder.
/// </summary>
public class Ins_ExportingSuccessWindow : MonoBehaviour
{
    public delegate void BoolDelegate(bool isOkay);

    public BoolDelegate onSubmit;

    public SBButton m_Button_OpenFolder;
    public SBButton m_Button_Close;

    public static Ins_ExportingSuccessWindow Instantiate()
    {
        var go = (GameObject)Object.Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_ExportingSuccessWindow"));
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
            go.transform.parent = panelForOverlay.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        return go.GetComponent<Ins_ExportingSuccessWindow>();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
        EventDelegate.Add(m_Button_OpenFolder.onClick, () => Close(true));
        EventDelegate.Add(m_Button_Close.onClick, () => Close(false));
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void Close(bool isOkay)
    {
        // The callback runs before the window is destroyed and is skipped when onSubmit is not
        // set.
        if (onSubmit != null)
            onSubmit(isOkay);
        Destroy(gameObject);
    }
}
