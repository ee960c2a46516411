/// <summary>
/// Completes once every feeler part is selected.
/// </summary>
public class Tutorial_SelectFeelers : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(5);
    }

    public override bool CheckMissionIsCompleted()
    {
        var feelers = FindParts(FeelerParts);
        return feelers.Count > 0 && feelers.TrueForAll(part => SelectionManager.Instance.SelectingList.Contains(part));
    }
}
