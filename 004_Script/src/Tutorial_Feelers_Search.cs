/// <summary>
/// Completes once the building palette is searched for the small antenna.
/// </summary>
public class Tutorial_Feelers_Search : Tutorial_Step
{
    private readonly BuildingPalettePanel_Insert m_palettePanel;
    private bool isCompleted;

    public Tutorial_Feelers_Search(BuildingPalettePanel_Insert palettePanel)
    {
        m_palettePanel = palettePanel;
        // The base constructor has already run ConfigureInitialState, so this hook is added after
        // the snail is laid out.
        m_palettePanel.onSearchKeywordChanged += OnHandleSearch;
    }

    protected override void ConfigureInitialState()
    {
        BuildSnail(4);
    }

    private void OnHandleSearch()
    {
        // The keyword is lowercased and matched as a substring: "Antenna Small Lever" matches,
        // while "small antenna" does not.
        if (m_palettePanel.SearchKeyword != null && m_palettePanel.SearchKeyword.ToLower().Contains("antenna small"))
        {
            // Unhooked on the first match, so the flag stays set whatever is typed later.
            RestoreConfig();
            isCompleted = true;
        }
    }

    public override bool CheckMissionIsCompleted()
    {
        return isCompleted;
    }

    public override void RestoreConfig()
    {
        m_palettePanel.onSearchKeywordChanged -= OnHandleSearch;
    }
}
