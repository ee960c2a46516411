using UnityEngine;

namespace Script.Supports
{
    /// <summary>
    /// What the pointer is over: the part of the active model, the part inside its submodel or flexible
    /// element, or a selectable, and where the ray hit it.
    /// </summary>
    public class PointingBrickInfo
    {
        public PointingBrickInfo()
        {
        }

        public PointingBrickInfo(ISelectable pointingSelectable, Vector3 hitPosInWorld)
        {
            PointingSelectable = pointingSelectable;
            HitPosInWorld = hitPosInWorld;
        }

        public PointingBrickInfo(LDrawPart pointingBrick, LDrawPart pointingBrickInSubModel, LDrawPart pointingBrickInFlexibleBrick, Vector3 hitPosInWorld)
        {
            PointingBrick = pointingBrick;
            PointingBrickInSubModel = pointingBrickInSubModel;
            PointingBrickInFlexibleBrick = pointingBrickInFlexibleBrick;
            HitPosInWorld = hitPosInWorld;
        }

        public LDrawPart PointingBrick { get; }
        public LDrawPart PointingBrickInSubModel { get; }
        public LDrawPart PointingBrickInFlexibleBrick { get; }
        public ISelectable PointingSelectable { get; }
        public Vector3 HitPosInWorld { get; }
    }
}
