/// <summary>
/// A tile of the building palette showing one bucket item.
/// </summary>
public interface IBrickTexture
{
    BucketItem BucketItem { get; set; }
    BrickPalette CurrentPalette { get; set; }
    bool IsNeedReDraw { get; set; }
    void UpdateSize();
}
