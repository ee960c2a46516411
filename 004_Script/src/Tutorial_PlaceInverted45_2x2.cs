/// <summary>
/// Completes once an inverted slope 45 2 x 2 and two Brick 1 x 3 are in the model.
/// </summary>
public class Tutorial_PlaceInverted45_2x2 : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(2);
    }

    public override bool CheckMissionIsCompleted()
    {
        return FindParts(Inverted45_2x2).Count >= 1 && FindParts(Brick1x3).Count >= 2;
    }
}
