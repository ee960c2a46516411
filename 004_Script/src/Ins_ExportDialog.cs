using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Modal dialog for exporting the pages: PDF or PNG images, the size, a transparent background for
/// images, and which pages ("1-3, 5"; empty for all). The choice is kept in the preferences; then
/// the file (PDF) or folder (PNG) is asked for and onSubmit gets it, with the pages as 0-based
/// indices or null for all.
/// </summary>
public class Ins_ExportDialog : MonoBehaviour
{
    public delegate void ReturnDelegate(bool export, string path, List<int> pages);

    public ReturnDelegate onSubmit;

    public SBButton m_Button_Pdf;
    public SBButton m_Button_Png;
    public SBButton m_Button_TransBg;
    public UIInput m_Input_Size;
    public UIInput m_Input_Pages;
    public SBButton m_Button_Export;
    public SBButton m_Button_Cancel;
    public SBButton m_Button_Close;

    public static Ins_ExportDialog Instantiate()
    {
        var go = (GameObject)Object.Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_ExportDialog"));
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
            go.transform.parent = panelForOverlay.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        return go.GetComponent<Ins_ExportDialog>();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
        var pref = Preferences.Instance.InstructionMakerPref;
        m_Input_Size.value = pref.ExportSize.ToString();
        m_Button_TransBg.IsChecked = pref.ExportFormatIsTransBg;
        SetFormat(pref.ExportFormat);
        EventDelegate.Add(m_Button_Pdf.onClick, () => SetFormat("pdf"));
        EventDelegate.Add(m_Button_Png.onClick, () => SetFormat("png"));
        EventDelegate.Add(m_Button_TransBg.onClick, () => m_Button_TransBg.IsChecked = !m_Button_TransBg.IsChecked);
        EventDelegate.Add(m_Button_Export.onClick, OnClickExport);
        EventDelegate.Add(m_Button_Cancel.onClick, OnClickCancel);
        EventDelegate.Add(m_Button_Close.onClick, OnClickCancel);
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void SetFormat(string format)
    {
        Preferences.Instance.InstructionMakerPref.ExportFormat = format;
        m_Button_Pdf.IsChecked = format == "pdf";
        m_Button_Png.IsChecked = format != "pdf";
        m_Button_TransBg.isEnabled = format != "pdf";
    }

    private void OnClickCancel()
    {
        if (onSubmit != null)
            onSubmit(false, null, null);
        Destroy(gameObject);
    }

    private void OnClickExport()
    {
        var pref = Preferences.Instance.InstructionMakerPref;
        if (int.TryParse(m_Input_Size.value, out int size) && size > 0)
            pref.ExportSize = size;
        pref.ExportFormatIsTransBg = m_Button_TransBg.IsChecked;
        var pages = ParsePages(m_Input_Pages.value, Ins_PageDesign_PageCardList.Current.GetTotalNumPages());
        var submit = onSubmit;
        FileBrowserHelper.StringDelegator callback = path => submit?.Invoke(true, path, pages);
        if (pref.ExportFormat == "pdf")
            FileBrowserHelper.Current.ExportInstructionAsPdf(null, "Instruction", callback);
        else
            FileBrowserHelper.Current.ExportInstructionAsPng(null, callback);
        Destroy(gameObject);
    }

    /// <summary>
    /// Page numbers and ranges separated by commas, counted from 1, to 0-based indices below the page
    /// count; null when the text is empty.
    /// </summary>
    public static List<int> ParsePages(string text, int pageCount)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var pages = new List<int>();
        foreach (var item in text.Split(','))
        {
            var bounds = item.Split('-');
            if (!int.TryParse(bounds[0], out int first) || !int.TryParse(bounds[bounds.Length - 1], out int last))
                continue;
            for (int page = first; page <= last; page++)
            {
                if (page >= 1 && page <= pageCount && !pages.Contains(page - 1))
                    pages.Add(page - 1);
            }
        }
        return pages;
    }
}
