// Stand-in for Unity.Burst: the attributes only mark code; nothing is compiled by Burst.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class BurstDiscardAttribute : Attribute { }
}
