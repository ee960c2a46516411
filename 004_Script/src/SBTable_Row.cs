using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One drawn row of an SBTable. A click flips the row's check box cells and is passed to the
/// table; a second click within DoubleClickTime counts as a double click.
/// </summary>
public class SBTable_Row : MonoBehaviour
{
    const float DoubleClickTime = 0.3f;

    public SBTable Table;
    public int Index;
    public List<SBTable_CellData> Cells;
    float mLastClickTime = -1f;

    void OnClick()
    {
        foreach (SBTable_CellData cell in Cells)
            if (cell.CellType == SBTable.CellType.CheckBox) cell.IsChecked = !cell.IsChecked;
        Table.onClickedRow?.Invoke(this);
        if (mLastClickTime >= 0f && RealTime.time - mLastClickTime <= DoubleClickTime)
        {
            mLastClickTime = -1f;
            Table.onDoubleClickedRow?.Invoke(this);
        }
        else
        {
            mLastClickTime = RealTime.time;
        }
    }
}
