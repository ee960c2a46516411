/// <summary>
/// Tells where designs can be shared, beside the finished snail; the user moves on with Next.
/// </summary>
public class Tutorial_Share : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(5, Red, Black);
    }

    public override bool CheckMissionIsCompleted()
    {
        return false;
    }
}
