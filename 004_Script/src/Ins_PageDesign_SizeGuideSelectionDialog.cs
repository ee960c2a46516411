/*
 * Lets the user pick, from the parts used in the step slots of the page currently open, which ones
 * get a size guide. Instantiate builds the dialog from a prefab and places it on the overlay
 * panel. Start wires the buttons, fills the table and shows the overlay shadow, and OnDestroy
 * undoes the input filter and shadow. A part qualifies when its description starts with one of a
 * few keywords, and each part name and color pair appears once. Create hands the checked parts to
 * onClose, while Cancel and Close hand it null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ins_PageDesign_SizeGuideSelectionDialog : MonoBehaviour
{
    /// <summary>
    /// Holds the values shown in one table row; AddContents fills it and AddRowDataInTable turns it
    /// into cells.
    /// </summary>
    public class PartInfo
    {
        public Texture partTexture;
        public LDrawPart part;
        public string partNo;
        public string partName;
        public string partColor;
    };

    /// <summary>
    /// Gets the checked parts on Create or null on Cancel and Close; when it is unset the dialog
    /// simply closes.
    /// </summary>
    public Ins_PageDesign_SizeGuideSelectionDialog.OnCloseDelegate onClose;

    public SBButton m_ButtonClose;
    public SBButton m_ButtonCancel;
    public SBButton m_ButtonCreate;
    public SBTable m_Table;
    public UILabel m_Label_NoParts;

    public delegate void OnCloseDelegate(List<LDrawPart> ret);

    /// <summary>
    /// Loads the dialog prefab from Resources, reparents it under the "PanelForOverlay" object when
    /// one exists, and limits dragging to the first UIRoot's panel.
    /// </summary>
    public static Ins_PageDesign_SizeGuideSelectionDialog Instantiate()
    {
        GameObject go = (GameObject)Object.Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_PageDesign_SizeGuideSelectionDialog"));
        Ins_PageDesign_SizeGuideSelectionDialog dialog = go.GetComponent<Ins_PageDesign_SizeGuideSelectionDialog>();

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            go.transform.parent = panelForOverlay.transform;
        }
        // Setting Transform.parent keeps the world transform, so local scale and position are
        // reset afterwards to put the dialog at unit scale in the centre of its new parent.
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        UIDragObject drag = go.GetComponent<UIDragObject>();
        drag.restrictWithinPanel = true;
        drag.contentRect = go.GetComponent<UIWidget>();
        drag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return dialog;
    }

    /// <summary>
    /// Runs on every close path, since all of them end in Destroy, so the tag filter and shadow
    /// added in Start are always undone.
    /// </summary>
    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        EventDelegate.Add(m_ButtonClose.onClick, new EventDelegate.Callback(OnClickCancel));
        EventDelegate.Add(m_ButtonCancel.onClick, new EventDelegate.Callback(OnClickCancel));
        EventDelegate.Add(m_ButtonCreate.onClick, new EventDelegate.Callback(OnClickCreate));

        InitTable();

        PanelForOverlay.ShowShadow();
    }

    private void OnClickCancel()
    {
        if (onClose != null)
        {
            onClose(null);
        }

        Destroy(gameObject);
    }

    private void OnClickCreate()
    {
        if (onClose != null)
        {
            // Only the first cell of each row is read; AddRowDataInTable puts the checkbox there
            // and gives it the row's part.
            foreach (List<SBTable_CellData> row in m_Table.rowDataList)
            {
                if (row[0].IsChecked == true)
                {
                    // Appends to the dialog's own list, which is then passed to onClose as is.
                    m_selectedParts.Add(row[0].Part);
                }
            }
            onClose(m_selectedParts);
        }

        Destroy(gameObject);
    }

    void OnClickTableRow(SBTable_Row row)
    {
    }

    #region SBTable 関係

    /// <summary>
    /// The four lists are parallel, one entry per column, and must keep the same order as the cells
    /// built in AddRowDataInTable.
    /// </summary>
    public void InitTable()
    {
        List<int> widthList = new List<int>() { 40, 60, 80, 180, 140 };
        List<string> titleList = new List<string> { " ", "Image", "Item no.", "Name", "Color" };
        List<SBTable.CellType> cellTypeList = new List<SBTable.CellType> { SBTable.CellType.Image, SBTable.CellType.Image, SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.ForColorInModelInfo };
        List<NGUIText.Alignment> alignList = new List<NGUIText.Alignment> { NGUIText.Alignment.Center, NGUIText.Alignment.Center, NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Center };

        int titleRowHeight = 60;
        bool autoResize = false;

        m_Table.createTable(titleList, widthList, cellTypeList, alignList, titleRowHeight, autoResize);

        m_Table.onClickedRow = OnClickTableRow;
        m_Table.onDoubleClickedRow = OnClickTableRow;

        // Refreshes the scroll position each time the table finishes drawing its rows.
        m_Table.onCompleteDrawContents += this.ResetScrollPosition;

        AddContents();
    }

    private void ResetScrollPosition()
    {
        m_Table.updateScrollPos();
    }

    /// <summary>
    /// Matching is a case-sensitive prefix test on the description, so "Technic, Axle 6" and "Tile
    /// 1 x 2" qualify while "Plate 1 x 2" does not.
    /// </summary>
    private string[] keywords = { "Tile", "Bar", "Technic, Axle", "Hose", "Technic, Liftarm" };
    private bool IsForSizeGuide(LDrawPart part)
    {
        string description = part.Model.Description;
        foreach (var keyword in keywords)
        {
            if (description.StartsWith(keyword))
            {
                return true;
            }
        }
        return false;
    }

    private void AddContents()
    {
        // Only the page currently shown in the page view is scanned, and only slots marked as step
        // slots.
        Ins_PageDesign_PageItemMeta meta = Ins_PageDesign_PageView.Current.CurrentPageMeta;

        // Keyed by part name and color code, so the first occurrence is kept: two red copies of
        // one tile in different steps give one row, and a blue copy of it gives a second row.
        Dictionary<KeyValuePair<string, int>, LDrawPart> partMap = new Dictionary<KeyValuePair<string, int>, LDrawPart>();
        foreach (Ins_PageDesign_SlotItemMeta slotMeta in meta.SlotMetaList)
        {
            if (slotMeta.IsForStep)
            {
                foreach (LDrawPart part in slotMeta.Contents.StepMeta.PartList)
                {
                    if (IsForSizeGuide(part))
                    {
                        var key = new KeyValuePair<string, int>(part.PartName, part.LDrawColor.ColorCode);
                        if (!partMap.ContainsKey(key))
                        {
                            partMap.Add(key, part);
                        }
                    }
                }
            }
        }
        if (partMap.Count > 0)
        {
            foreach (var kvPair in partMap)
            {
                var part = kvPair.Value;
                // A modified flexible or assembly part is swapped for a new part loaded from its
                // original file in the same color, and that new object is what the row and onClose
                // receive.
                if (part.Model.IsModifiedFlexibleOrAssemblyBrick)
                {
                    Debug.Log(part.Model.OriginalFilename);
                    part = new LDrawPart(part.Model.OriginalFilename) { ColorCode = part.ColorCode };
                }

                PartInfo partInfo = new PartInfo();
                partInfo.part = part;
                partInfo.partNo = part.Model.ModelName;
                partInfo.partName = part.Model.Description;
                partInfo.partColor = part.LDrawColor.ColorName;

                AddRowDataInTable(partInfo);
            }
            // With no qualifying parts the Create button is disabled and the "no parts" label is
            // shown instead of an empty table.
            m_ButtonCreate.isEnabled = true;
            m_Label_NoParts.gameObject.SetActive(false);
        }
        else
        {
            m_ButtonCreate.isEnabled = false;
            m_Label_NoParts.gameObject.SetActive(true);
        }

        // Rows are only added to the table's data, so it is redrawn once after all of them are in.
        m_Table.redrawTable();
    }

    /// <summary>
    /// 部品をリストに追加
    /// </summary>
    void AddRowDataInTable(PartInfo partInfo)
    {
        Texture thumb = partInfo.partTexture;

        List<SBTable_CellData> rowData = new List<SBTable_CellData>();

        // Cell 0 is an unchecked checkbox that carries the part; OnClickCreate reads both its
        // checked state and its part.
        var cellData = new SBTable_CellData(false);
        cellData.Part = partInfo.part;
        rowData.Add(cellData);

        cellData = new SBTable_CellData(thumb);
        cellData.Part = partInfo.part;
        rowData.Add(cellData);

        cellData = new SBTable_CellData(partInfo.partNo);
        rowData.Add(cellData);

        cellData = new SBTable_CellData(partInfo.partName);
        rowData.Add(cellData);

        cellData = new SBTable_CellData(partInfo.partColor);
        // The color name cell is given the same special cell type as the fifth column declared in
        // InitTable.
        cellData.CellType = SBTable.CellType.ForColorInModelInfo;
        rowData.Add(cellData);

        m_Table.addRow(rowData);
    }

    #endregion

    /// <summary>
    /// Filled only by OnClickCreate.
    /// </summary>
    private List<LDrawPart> m_selectedParts = new List<LDrawPart>();
}
