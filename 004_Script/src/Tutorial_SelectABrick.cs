/// <summary>
/// Completes once a Brick 1 x 2 is selected.
/// </summary>
public class Tutorial_SelectABrick : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        AddParts(new System.Collections.Generic.List<LDrawPart> { CreatePart(Brick1x2, Red, UnityEngine.Vector3.zero) });
    }

    public override bool CheckMissionIsCompleted()
    {
        return SelectionManager.Instance.SelectingList.Exists(part => FindParts(Brick1x2).Contains(part));
    }
}
