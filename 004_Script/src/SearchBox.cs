using UnityEngine;

/// <summary>
/// The building palette's search field: what is typed or searched for becomes the palette's
/// search keyword.
/// </summary>
public class SearchBox : MonoBehaviour
{
    public static SearchBox Current;

    [SerializeField] UIInput input;

    void Awake()
    {
        Current = this;
    }

    void Start()
    {
        if (input != null) EventDelegate.Add(input.onChange, () => SetKeyword(input.value));
    }

    void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    public void Search(string keyword)
    {
        if (input != null) input.Set(keyword, false);
        SetKeyword(keyword);
    }

    /// <summary>
    /// Searches for parts whose description is like the first selected part's.
    /// </summary>
    public void SearchAlternatives()
    {
        if (SelectionManager.Instance.SelectingCount == 0) return;
        Search(BrickPalette.GetAlternativeSearchKeyword(SelectionManager.Instance.SelectingList[0].Model.Description));
    }

    public void setFocus(bool focus)
    {
        if (input != null) input.isSelected = focus;
    }

    static void SetKeyword(string keyword)
    {
        if (BuildingPalettePanel_Insert.Current != null) BuildingPalettePanel_Insert.Current.SearchKeyword = keyword;
    }
}
