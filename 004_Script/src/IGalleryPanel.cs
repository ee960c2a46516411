/// <summary>
/// A gallery of the building palette's parts, grouped by category.
/// </summary>
public interface IGalleryPanel
{
    void ScrollToCategory(Bucket bucket);
}
