// Stand-in for the Unity engine's UnityEngine.Rendering: the enums the code names; nothing is rendered.
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { BlendProbes }
}
