/*
 * Fills an SBTable with one row per failed part for the LXF export result window. Start finds the
 * SBTable and defines five columns: LDraw ID, LEGO ID, description, quantity and error type.
 * updateTable then clears the rows, adds each dictionary's entries in a fixed order with a fixed
 * error label, and refreshes the scroll position.
 */
using Script.Services;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;

public class ExportAsLxfResult_ResultError : MonoBehaviour
{
  private SBTable table;

  public void updateTable(Dictionary<PartInfo, int> nonexisitngPartInfoDic, Dictionary<PartInfo, int> unknownPartInfoDic, Dictionary<PartInfo, int> unknownAssemblyInfoDic, Dictionary<PartInfo, int> unknownDecorationsInfoDic, Dictionary<PartInfo, int> unknownStickersInfoDic)
  {
    // The lookup is repeated here so that updateTable can run before Start has cached the table.
    if (table == null)
    {
      getComponents();
    }
    table.resetTableContents();

    // Row order and labels match the TSV written by ExportAsLxfResultWindow; missing parts and
    // missing assemblies share the ID Unknown label.
    foreach (var nonexistingPartInfo in nonexisitngPartInfoDic)
    {
      var columnInfo = obtainColumnInfo(nonexistingPartInfo, "No LEGO Mesh");
      addRowDataInTable(columnInfo);
    }
    foreach (var unknownPartInfo in unknownPartInfoDic)
    {
      var columnInfo = obtainColumnInfo(unknownPartInfo, "ID Unknown");
      addRowDataInTable(columnInfo);
    }
    foreach (var unknownAssemblyInfo in unknownAssemblyInfoDic)
    {
      var columnInfo = obtainColumnInfo(unknownAssemblyInfo, "ID Unknown");
      addRowDataInTable(columnInfo);
    }
    foreach(var unknownDecorationsInfo in unknownDecorationsInfoDic)
    {
      var columnInfo = obtainColumnInfo(unknownDecorationsInfo, "Decorations");
      addRowDataInTable(columnInfo);
    }
    foreach (var unknownStickersInfo in unknownStickersInfoDic)
    {
      var columnInfo = obtainColumnInfo(unknownStickersInfo, "Stickers");
      addRowDataInTable(columnInfo);
    }

    table.updateScrollPos();
  }

  private void addRowDataInTable(ColumnInfo columnInfo)
  {
    // Cells are added in the same order as the columns defined in initTable: LDraw ID, LEGO ID,
    // description, quantity, error type.
    List<SBTable_CellData> cellList = new List<SBTable_CellData>();
    SBTable_CellData cellData = new SBTable_CellData(columnInfo.ldrawId);
    cellList.Add(cellData);
    cellData = new SBTable_CellData(columnInfo.designId);
    cellList.Add(cellData);
    cellData = new SBTable_CellData(columnInfo.description);
    cellList.Add(cellData);
    // qty is the int count, for the Number-typed fourth column.
    cellData = new SBTable_CellData(columnInfo.qty);
    cellList.Add(cellData);
    cellData = new SBTable_CellData(columnInfo.errorType);
    cellList.Add(cellData);
    table.addRow(cellList);
  }

  private ColumnInfo obtainColumnInfo(KeyValuePair<PartInfo, int> item, string errorType)
  {
    // qty comes from the dictionary value, which is the occurrence count built by initContents.
    return new ColumnInfo()
    {
      ldrawId = item.Key.ldrawItemNo,
      description = item.Key.description,
      designId = item.Key.lddItemNo,
      qty = item.Value,
      errorType = errorType,
    };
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
    // The four lists are parallel, with one entry per column; the widths total 640.
    List<int> width_list = new List<int> { 100, 100, 320, 40, 80};
    List<string> text_list = new List<string> { "LDrawID", "LEGO ID", "Description", "Qty.", "ErrorType" };
    List<SBTable.CellType> type_list = new List<SBTable.CellType>
    { SBTable.CellType.Text
    , SBTable.CellType.Text
    , SBTable.CellType.Text
    , SBTable.CellType.Number
    , SBTable.CellType.Text
    };
    List<NGUIText.Alignment> alignment_list = new List<NGUIText.Alignment>
    { NGUIText.Alignment.Center
    , NGUIText.Alignment.Center
    , NGUIText.Alignment.Left
    , NGUIText.Alignment.Center
    , NGUIText.Alignment.Center
    };

    int row_height = 30;
    bool use_header = true;

    table.createTable(text_list, width_list, type_list, alignment_list, row_height, use_header);
    // The scroll position is refreshed again each time the table finishes drawing its contents.
    table.onCompleteDrawContents += resetScrollPosition;
  }

  void resetScrollPosition()
  {
    table.updateScrollPos();
  }

  public class ColumnInfo
  {
    public string ldrawId;
    public string description;
    public string designId;
    public int qty;
    public string errorType;
  }
}
