/*
 * Draws a table from column widths and a row height. createTable records the layout, rebuilds the
 * header labels and redraws every row from rowDataList. Each row becomes a Row object whose cell
 * children are placed by AddCell, which offsets each cell by the summed widths of the earlier
 * columns. addRow appends and draws a single row, while redrawTable and resetTableContents clear
 * the drawn rows first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrolling table of rows under a header. createTable sets the columns (title, width, type,
/// alignment) and row height; cells draw by their own type; rows are kept as data in rowDataList and drawn as SBTable_Row
/// objects of labels, textures and check marks.
/// </summary>
public class SBTable : MonoBehaviour
{
    public enum CellType { Text, Number, Link, Image, CheckBox, ForColorInModelInfo }

    public delegate void RowDelegate(SBTable_Row row);
    public delegate void VoidDelegate();

    public RowDelegate onClickedRow;
    public RowDelegate onDoubleClickedRow;
    public VoidDelegate onCompleteDrawContents;
    /// <summary>
    /// The row data outlives the drawn objects, and redrawTable rebuilds mRows from it, so changes
    /// made here directly show only after addRow or a redraw.
    /// </summary>
    public List<List<SBTable_CellData>> rowDataList = new List<List<SBTable_CellData>>();
    [SerializeField] Transform content;
    [SerializeField] UIScrollView scrollView;
    List<int> mWidths = new List<int>();
    List<NGUIText.Alignment> mAlignments = new List<NGUIText.Alignment>();
    int mRowHeight = 30;
    bool mHasGuideLine;
    readonly List<SBTable_Row> mRows = new List<SBTable_Row>();

    Transform Content => content != null ? content : transform;

    public void createTable(List<string> titles, List<int> widths, List<CellType> types, List<NGUIText.Alignment> alignments, int rowHeight, bool hasGuideLine)
    {
        // The lists are kept by reference, so later changes by the caller affect any cells drawn
        // afterwards.
        mWidths = widths;
        mAlignments = alignments;
        mRowHeight = rowHeight;
        mHasGuideLine = hasGuideLine;
        // An existing Header child is reused and emptied, so calling createTable again replaces
        // the titles instead of adding a second header.
        Transform header = transform.Find("Header") ?? new GameObject("Header").transform;
        header.SetParent(transform, false);
        NGUITools.DestroyChildren(header);
        for (int i = 0; i < titles.Count; i++)
            AddLabel(header, i, titles[i]);
        redrawTable();
    }

    public void addRow(List<SBTable_CellData> row)
    {
        rowDataList.Add(row);
        // Draws only the new row without clearing the others, so its index is the last position.
        DrawRow(rowDataList.Count - 1);
        onCompleteDrawContents?.Invoke();
    }

    public void redrawTable()
    {
        ClearRows();
        for (int i = 0; i < rowDataList.Count; i++) DrawRow(i);
        onCompleteDrawContents?.Invoke();
    }

    public void resetTableContents()
    {
        rowDataList.Clear();
        // Unlike the redraw paths, this raises no onCompleteDrawContents.
        ClearRows();
    }

    public void updateScrollPos()
    {
        if (scrollView != null) scrollView.ResetPosition();
    }

    void ClearRows()
    {
        foreach (SBTable_Row row in mRows) Destroy(row.gameObject);
        mRows.Clear();
    }

    void DrawRow(int index)
    {
        SBTable_Row row = new GameObject("Row" + index).AddComponent<SBTable_Row>();
        row.transform.SetParent(Content, false);
        // Header labels sit at y 0, so rows start one row height lower; with a height of 30, row
        // index 2 sits at y -90.
        row.transform.localPosition = new Vector3(0f, -(index + 1) * mRowHeight, 0f);
        row.Table = this;
        row.Index = index;
        row.Cells = rowDataList[index];
        for (int i = 0; i < row.Cells.Count; i++)
        {
            SBTable_CellData cell = row.Cells[i];
            // Image and check box cells get a texture or an SBButton. A link with a URL becomes a
            // url-tagged NGUI label, and every other case, including Number and a link without a
            // URL, becomes a plain text label.
            if (cell.CellType == CellType.Image)
                AddCell<UITexture>(row.transform, i).mainTexture = cell.Texture;
            else if (cell.CellType == CellType.CheckBox)
                AddCell<SBButton>(row.transform, i).IsChecked = cell.IsChecked;
            else if (cell.CellType == CellType.Link && cell.LinkUrl != null)
                AddLabel(row.transform, i, "[url=" + cell.LinkUrl + "]" + cell.Text + "[/url]");
            else
                AddLabel(row.transform, i, cell.Text);
        }
        // The guide line uses column -1: it starts at x 0, spans all column widths and is 1 high.
        if (mHasGuideLine) AddCell<UISprite>(row.transform, -1).spriteName = "line";
        mRows.Add(row);
    }

    T AddCell<T>(Transform parent, int column) where T : Component
    {
        GameObject cell = new GameObject(column < 0 ? "GuideLine" : "Cell" + column);
        cell.transform.SetParent(parent, false);
        float x = 0f;
        // For example, widths of 100, 50 and 80 put column 2 at x 150; a column past the end of
        // the widths list sits at their full sum and gets a width of 100.
        for (int i = 0; i < column && i < mWidths.Count; i++) x += mWidths[i];
        cell.transform.localPosition = new Vector3(x, 0f, 0f);
        T component = cell.AddComponent<T>();
        if (component is UIWidget widget)
        {
            widget.width = column < 0 ? Sum(mWidths) : column < mWidths.Count ? mWidths[column] : 100;
            widget.height = column < 0 ? 1 : mRowHeight;
        }
        return component;
    }

    void AddLabel(Transform parent, int column, string text)
    {
        UILabel label = AddCell<UILabel>(parent, column);
        label.text = text;
        // Columns without an alignment entry keep the label's default alignment.
        if (column < mAlignments.Count) label.alignment = mAlignments[column];
    }

    static int Sum(List<int> values)
    {
        int sum = 0;
        foreach (int v in values) sum += v;
        return sum;
    }
}
