using System;

namespace Studio.Connectivity
{
    public static class AxleReader
    {
        /// <summary>
        /// The subtype in the first (AxleT) numbering; a subtype that has no number there throws.
        /// </summary>
        public static int GetV0AxleType(int subType)
        {
            if (!Enum.IsDefined(typeof(AxleT), subType))
                throw new ArgumentOutOfRangeException(nameof(subType), subType, "No AxleT value for this axle subtype");
            return subType;
        }
    }
}
