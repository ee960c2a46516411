using UnityEngine;

/// <summary>
/// Category row of the building palette (Shape and Type modes). A main category holds its
/// sub-category rows in flowLayout and, for a meta category, folds them with its
/// CollapsableWidget; a click passes the row's bucket to onClick.
/// </summary>
public class BuildingPalette_CategoryItem : MonoBehaviour
{
    public delegate void BucketDelegate(Bucket bucket);
    public delegate void VoidDelegate();

    public BucketDelegate onClick;
    public VoidDelegate onUpdateSize;
    public UIFlow flowLayout;
    [SerializeField] UILabel textLabel;
    [SerializeField] UIWidget titleWidget;
    Bucket mBucket;
    BrickPalette _brickPaletteInstance;

    /// <summary>
    /// The palette must be set before Bucket, whose setter reads its search keyword.
    /// </summary>
    public static BuildingPalette_CategoryItem Instantiate(BrickPalette brickPalette)
    {
        GameObject gameObject = GameObject.Instantiate(Resources.Load("BuildingPalette_CategoryItem")) as GameObject;
        BuildingPalette_CategoryItem item = gameObject.GetComponent<BuildingPalette_CategoryItem>();
        item._brickPaletteInstance = brickPalette;
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = Vector3.zero;
        return item;
    }

    public string Text
    {
        get => textLabel.text;
        set => textLabel.text = value;
    }

    /// <summary>
    /// While a search is active the row shows the result count, e.g. "Bricks ( 12 results )".
    /// </summary>
    public Bucket Bucket
    {
        get => mBucket;
        set
        {
            mBucket = value;
            if (mBucket == null) return;
            Text = string.IsNullOrEmpty(_brickPaletteInstance.LastSearchKeyword)
                ? mBucket.BucketName
                : mBucket.BucketName + " ( " + mBucket.CachedBucketItemList.Count + " results )";
        }
    }

    public int SubCategoryCount => flowLayout != null ? flowLayout.GetChildList().Count : 0;

    public void addSubCategory(BuildingPalette_CategoryItem item)
    {
        flowLayout.AddChild(item.transform);
        item.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Lays the sub-categories out and sizes the row to its title plus them, folded or not;
    /// notify tells the owner through onUpdateSize.
    /// </summary>
    public void updateLayout(bool notify)
    {
        int height = titleWidget != null ? titleWidget.height : 0;
        if (flowLayout != null)
        {
            flowLayout.Reposition();
            height += flowLayout.height;
        }
        CollapsableWidget collapsable = GetComponent<CollapsableWidget>();
        if (collapsable != null) collapsable.ChangeOriginalHeight(height);
        else GetComponent<UIWidget>().height = height;
        if (notify) onUpdateSize?.Invoke();
    }

    void OnClick()
    {
        onClick?.Invoke(Bucket);
    }
}
