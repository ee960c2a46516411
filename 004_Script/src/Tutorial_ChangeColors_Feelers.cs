/// <summary>
/// Lays out the snail with its feelers selected; completes once they are all black.
/// </summary>
public class Tutorial_ChangeColors_Feelers : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(5);
        SelectionManager.Instance.addToSelection(FindParts(FeelerParts));
    }

    public override bool CheckMissionIsCompleted()
    {
        var feelers = FindParts(FeelerParts);
        return feelers.Count > 0 && feelers.TrueForAll(part => part.ColorCode == Black);
    }
}
