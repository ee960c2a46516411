// Stand-in for the Unity engine: Random, a seedable generator with Unity's ranges (float max inclusive, int max exclusive).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new();

        public static float value => (float)s_Random.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
