/// <summary>
/// Completes once a second Brick 1 x 2 and a slope 33 3 x 2 are in the model.
/// </summary>
public class Tutorial_Place33_3x2 : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(3);
    }

    public override bool CheckMissionIsCompleted()
    {
        return FindParts(Brick1x2).Count >= 2 && FindParts(Slope33_3x2).Count >= 1;
    }
}
