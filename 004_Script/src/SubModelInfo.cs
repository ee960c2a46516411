/// <summary>
/// One link of the chain from the main model down to a submodel: the model, the step of the parent
/// that places it, the link above and the depth (-1 for the main model).
/// </summary>
public class SubModelInfo
{
    public SubModelInfo parentModelInfo;
    public LDrawStep parentStep;
    public LDrawModel model;
    public int depth;

    public SubModelInfo(SubModelInfo parentModelInfo, LDrawStep parentStep, LDrawModel model, int depth)
    {
        this.parentModelInfo = parentModelInfo;
        this.parentStep = parentStep;
        this.model = model;
        this.depth = depth;
    }
}
