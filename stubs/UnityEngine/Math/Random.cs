// Stand-in for UnityEngine's Random (engine stand-in): a seedable generator.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            // Seeds give other sequences here than in Unity, whose generator differs.
            generator = new System.Random(seed);
        }

        public static float value => (float)generator.NextDouble();

        // Maximum exclusive.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
        }

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (float)(generator.Next(0, 16777217) / 16777216.0);
        }
    }
}
