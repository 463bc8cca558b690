// Stand-in for the Unity engine: UnityEngine.Random, a xorshift128 generator with a fixed start seed so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static uint s_x, s_y, s_z, s_w;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            s_x = (uint)seed; s_y = s_x * 1812433253U + 1U; s_z = s_y * 1812433253U + 1U; s_w = s_z * 1812433253U + 1U;
        }

        static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y; s_y = s_z; s_z = s_w;
            return s_w = (s_w ^ (s_w >> 19)) ^ (t ^ (t >> 8));
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x007FFFFF) * (1.0f / 8388607.0f);

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

        // min..max-1; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return minInclusive - (int)(Next() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
