/// <summary>
/// A scene object that stands for a selectable, found from what a ray hit.
/// </summary>
public interface ISelectableWorldObject
{
    ISelectable Selectable { get; }
}
