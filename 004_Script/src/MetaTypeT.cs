/// <summary>
/// Six meta item kinds numbered 0 to 5, PartItem through ReferenceImageItem.
/// </summary>
public enum MetaTypeT
{
    PartItem,
    SubModelItem,
    StepItem,
    AddStep,
    EmptyStep,
    ReferenceImageItem
}
