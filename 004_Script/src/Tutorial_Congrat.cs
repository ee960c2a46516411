/// <summary>
/// Shows the finished snail; the user moves on with Next.
/// </summary>
public class Tutorial_Congrat : Tutorial_Step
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
