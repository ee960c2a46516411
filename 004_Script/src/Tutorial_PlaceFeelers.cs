/// <summary>
/// Completes once two antenna bases and two levers are in the model.
/// </summary>
public class Tutorial_PlaceFeelers : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(4);
    }

    public override bool CheckMissionIsCompleted()
    {
        return FindParts(FeelerBase).Count >= 2 && FindParts(FeelerLever).Count >= 2;
    }
}
