/// <summary>
/// Marks model items (steps, parts) that a list can show folded.
/// </summary>
public interface ICollapsable
{
}
