/// <summary>
/// A cell that exposes its SBTable_CellData through a read-write property.
/// </summary>
public interface SBTable_ICell
{
    SBTable_CellData CellData { get; set; }
}
