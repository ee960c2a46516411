/*
 * Fills an SBTable with the failed parts of a set import, one row of four cells per part. Start
 * finds the table and creates its columns. If updateTable runs first, it only looks the table up,
 * so the columns still come from initTable. Each part is turned into a ColumnInfo and then into a
 * list of cells, whose order must match the column lists in initTable.
 */
using Script.Services.LEGOSetImport;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the parts of a set import that failed, one row per part, with a link column that searches
/// the part number on PriviNex.
/// </summary>
public class ImportLegoSetResult_ResultError : MonoBehaviour
{
    /// <summary>
    /// One row's values in display order; the colour is already a name resolved from the part's
    /// colour code.
    /// </summary>
    public class ColumnInfo
    {
        public string       itemNo;
        public string       description;
        public string       partColor;
        public int          qty;
    }


    private SBTable     table = null;


    public void updateTable(List<LEGOSetPartInfo> errorItemList)
    {
        if (table == null)
        {
            getComponents();
        }

        // Clears earlier rows so each call shows only the given list; a null list leaves the table
        // empty.
        table.resetTableContents();

        if (errorItemList != null)
        {
            foreach (LEGOSetPartInfo item in errorItemList)
            {
                ColumnInfo info = obtainColumnInfo(item);

                addRowDataInTable(info);
            }
        }

        table.updateScrollPos();
    }

    private void addRowDataInTable(ColumnInfo columnInfo)
    {
        List<SBTable_CellData> dataDicArray = new List<SBTable_CellData>();

        //---Part No column data
        SBTable_CellData data = new SBTable_CellData(columnInfo.itemNo);
        data.CellType = SBTable.CellType.Link;
        // The link cell carries a search address built by appending the part number to a fixed
        // query.
        data.LinkUrl = "https://www.privinex.com/v2/search.page?q=" + columnInfo.itemNo + "#T=A";
        dataDicArray.Add(data);

        //---Description column data
        data = new SBTable_CellData(columnInfo.description);
        dataDicArray.Add(data);

        //---Color column data
        data = new SBTable_CellData(columnInfo.partColor);
        dataDicArray.Add(data);

        //---Quantity column data
        data = new SBTable_CellData((float)columnInfo.qty) ;
        dataDicArray.Add(data);

        table.addRow(dataDicArray);
    }


    private ColumnInfo obtainColumnInfo(LEGOSetPartInfo item)
    {
        ColumnInfo result = new ColumnInfo();

        result.itemNo       = item.BLItemNumber;
        result.description  = item.PartDescription;
        // The lookup result is read directly, so the colour library must return a colour for every
        // colour code in the list.
        result.partColor    = ColorLibrary.Instance.GetStudioColorForLDrawCode(item.LDrawColorID).ColorName;
        result.qty          = item.Quantity;

        return result;
    }

    private void getComponents()
    {
        table = transform.GetComponent<SBTable>();
    }

    private void Start()
    {
        getComponents();
        initTable();
    }

    public void initTable()
    {
         // The four lists are parallel. For example, index 0 is Part No. at width 100 with a Link
         // cell and a centred header, and index 3 is Quantity at width 90 with a Number cell and a
         // left header. Adding a column means extending all four lists and addRowDataInTable.
         List<int>                  columnWidthArray = new List<int> { 100, 350, 120,  90 };
         List<string>               columnNameArray  = new List<string> { "Part No.", "Description", "Color", "Quantity" };
         List<SBTable.CellType>     columnTypeArray  = new List<SBTable.CellType> { SBTable.CellType.Link, SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.Number };
         List<NGUIText.Alignment>   colNameArrAlign  = new List<NGUIText.Alignment> { NGUIText.Alignment.Center,    NGUIText.Alignment.Left,   NGUIText.Alignment.Center,   NGUIText.Alignment.Left};

        int     rowHight                = 30;
        bool    hasBottomHGuideLine     = true;
        table.createTable(columnNameArray, columnWidthArray, columnTypeArray, colNameArrAlign, rowHight, hasBottomHGuideLine);

        // Refreshes the scroll position whenever the table finishes drawing; each call to
        // initTable adds another subscription.
        table.onCompleteDrawContents += resetScrollPosition;
    }

    private void resetScrollPosition()
    {
        table.updateScrollPos();
    }
}
