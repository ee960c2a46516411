/*
 * Instantiate loads the prefab, puts it under the overlay panel and resets scale and position.
 * Start wires the three buttons, adds the PopUpDialog tag to UICamera's event filter, shows the
 * shadow and fills a five-column table. The table has one row per distinct part name and colour
 * code found in the step slots of the current page. Both button handlers call onClose and then
 * destroy the dialog. OnDestroy then removes the tag and hides the shadow that Start added.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Modal dialog listing each part and colour used by the steps of the current page; on Create it
/// hands back the checked ones, on Cancel null.
/// </summary>
public class Ins_PageDesign_ColorGuideSelectionDialog : MonoBehaviour
{
    /// <summary>
    /// ret is null when cancelled. It is an empty list when Create is pressed with nothing checked.
    /// </summary>
    public delegate void OnCloseDelegate(List<ColorGuidePartInfo> ret);

    public OnCloseDelegate onClose;

    public SBButton m_ButtonClose;
    public SBButton m_ButtonCancel;
    public SBButton m_ButtonCreate;
    public SBTable m_Table;
    public UILabel m_Label_NoParts;

    public static Ins_PageDesign_ColorGuideSelectionDialog Instantiate()
    {
        var go = (GameObject)Object.Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_PageDesign_ColorGuideSelectionDialog"));
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        // With no object named PanelForOverlay, the dialog stays at the scene root, and scale and
        // position are still reset.
        if (panelForOverlay != null)
            go.transform.parent = panelForOverlay.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        return go.GetComponent<Ins_PageDesign_ColorGuideSelectionDialog>();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        EventDelegate.Add(m_ButtonClose.onClick, OnClickCancel);
        EventDelegate.Add(m_ButtonCancel.onClick, OnClickCancel);
        EventDelegate.Add(m_ButtonCreate.onClick, OnClickCreate);
        InitTable();
        PanelForOverlay.ShowShadow();
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void OnClickCancel()
    {
        // The dialog closes even when no onClose handler is set.
        if (onClose != null)
            onClose(null);
        Destroy(gameObject);
    }

    private void OnClickCreate()
    {
        if (onClose != null)
        {
            var selected = new List<ColorGuidePartInfo>();
            foreach (List<SBTable_CellData> row in m_Table.rowDataList)
            {
                // The checkbox lives in column 0 only. That cell also carries the Part given to it
                // in InitTable, so name and colour are read back from it.
                if (row[0].IsChecked == true)
                    selected.Add(new ColorGuidePartInfo(row[0].Part.PartName, row[0].Part.ColorCode, true, Vector2.zero, Vector2.zero, Vector2.zero));
            }
            onClose(selected);
        }
        Destroy(gameObject);
    }

    private void InitTable()
    {
        // The five lists run in parallel, one entry per column: checkbox, image, item number,
        // name, colour. Their widths sum to 500.
        var widthList = new List<int> { 40, 60, 80, 180, 140 };
        var titleList = new List<string> { " ", "Image", "Item no.", "Name", "Color" };
        var cellTypeList = new List<SBTable.CellType> { SBTable.CellType.Image, SBTable.CellType.Image, SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.ForColorInModelInfo };
        var alignList = new List<NGUIText.Alignment> { NGUIText.Alignment.Center, NGUIText.Alignment.Center, NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Center };
        m_Table.createTable(titleList, widthList, cellTypeList, alignList, 60, false);

        // The set dedupes rows. The same part in the same colour in two steps gives one row, and
        // the same part in another colour gives its own row.
        var keys = new HashSet<(string, int)>();
        foreach (var slotMeta in Ins_PageDesign_PageView.Current.CurrentPageMeta.SlotMetaList)
        {
            // Only slots holding a step contribute parts.
            if (!slotMeta.IsForStep)
                continue;
            foreach (var part in slotMeta.Contents.StepMeta.PartList)
            {
                if (!keys.Add((part.PartName, part.ColorCode)))
                    continue;
                var row = new List<SBTable_CellData>();
                // The checkbox starts unchecked. Only this first cell is read back by
                // OnClickCreate.
                row.Add(new SBTable_CellData(false) { Part = part });
                row.Add(new SBTable_CellData((Texture)null) { Part = part });
                row.Add(new SBTable_CellData(part.Model.ModelName));
                row.Add(new SBTable_CellData(part.Model.Description));
                row.Add(new SBTable_CellData(part.LDrawColor.ColorName) { CellType = SBTable.CellType.ForColorInModelInfo });
                m_Table.addRow(row);
            }
        }
        // With no parts, Create is disabled and the no-parts label is shown instead.
        m_ButtonCreate.isEnabled = keys.Count > 0;
        m_Label_NoParts.gameObject.SetActive(keys.Count == 0);
        m_Table.redrawTable();
    }
}
