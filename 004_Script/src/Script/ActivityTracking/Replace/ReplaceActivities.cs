/*
 * Two activity records for brick replacement: one names the old part, the new part and the method,
 * and the other names the new part and how many bricks were replaced. Each only formats its fields
 * in ToString.
 */
namespace Script.ActivityTracking.Replace
{
    public class ReplaceBrickDetail : IActivityData
    {
        public string FromPart { get; }
        public string ToPart { get; }
        public string Method { get; }

        public ReplaceBrickDetail(string fromPart, string toPart, string method)
        {
            FromPart = fromPart;
            ToPart = toPart;
            Method = method;
        }

        public override string ToString() => $"Replace {FromPart} with {ToPart} by {Method}";
    }

    public class ReplaceBricks : IActivityData
    {
        public string PartName { get; }
        public int Count { get; }

        public ReplaceBricks(string partName, int count)
        {
            PartName = partName;
            Count = count;
        }

        /// <summary>
        /// For example, PartName "X" with Count 4 gives "Replace 4 bricks with X".
        /// </summary>
        public override string ToString() => $"Replace {Count} bricks with {PartName}";
    }
}
