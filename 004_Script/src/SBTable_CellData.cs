/*
 * Each constructor fills only the field that belongs to its cell type and leaves the others at
 * their defaults, so CellType decides which field carries the value.
 */
using UnityEngine;

/// <summary>
/// Content of one table cell; the constructor used sets its type.
/// </summary>
public class SBTable_CellData
{
    public SBTable.CellType CellType;
    public string Text = "";
    public float Number;
    public Texture Texture;
    public bool IsChecked;
    public string LinkUrl;
    public LDrawPart Part;

    public SBTable_CellData(string text)
    {
        CellType = SBTable.CellType.Text;
        // A null text is stored as empty, so this constructor never leaves Text null.
        Text = text ?? "";
    }

    public SBTable_CellData(float number)
    {
        CellType = SBTable.CellType.Number;
        Number = number;
        // Number cells also keep their value as text, formatted with the current culture, so 1.5
        // may read "1,5".
        Text = number.ToString();
    }

    public SBTable_CellData(Texture texture)
    {
        CellType = SBTable.CellType.Image;
        Texture = texture;
    }

    public SBTable_CellData(bool isChecked)
    {
        CellType = SBTable.CellType.CheckBox;
        IsChecked = isChecked;
    }
}
