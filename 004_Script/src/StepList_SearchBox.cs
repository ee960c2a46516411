using System;
using UnityEngine;

/// <summary>
/// The step list's search field. The keyword (a text or a query such as "=warning()") is kept
/// statically so the step list can filter by it; onSearchKeywordChanged tells it to.
/// </summary>
public class StepList_SearchBox : MonoBehaviour
{
    public static StepList_SearchBox Current;
    public static string SearchKeyword { get; private set; } = "";
    public static event Action onSearchKeywordChanged;

    [SerializeField] UIInput input;

    void Awake()
    {
        Current = this;
    }

    void Start()
    {
        if (input != null) EventDelegate.Add(input.onSubmit, () => Search(input.value));
    }

    void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    public void Search(string keyword)
    {
        if (input != null) input.Set(keyword, false);
        if (SearchKeyword == keyword) return;
        SearchKeyword = keyword;
        onSearchKeywordChanged?.Invoke();
    }
}
