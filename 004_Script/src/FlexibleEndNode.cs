/// <summary>
/// Links to a paired end node and places an anchor point, stored in the part's local space, through
/// that part's transform matrix.
/// </summary>
public class FlexibleEndNode : UnityEngine.MonoBehaviour
{
    public FlexibleEndNode other;
    public LDrawPart part;
    public UnityEngine.Vector3 localAnchorPoint;
    public UnityEngine.Vector3 AnchorPosition { get { return part.TransformMatrix.MultiplyPoint3x4(localAnchorPoint); } }
}
