/// <summary>
/// Completes once every shell part is red.
/// </summary>
public class Tutorial_ChangeColors_Shell : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(5, Yellow, Black);
    }

    public override bool CheckMissionIsCompleted()
    {
        var shell = FindParts(ShellParts);
        return shell.Count > 0 && shell.TrueForAll(part => part.ColorCode == Red);
    }
}
