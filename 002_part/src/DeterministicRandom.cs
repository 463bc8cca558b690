// Seeded random source with a fixed algorithm, independent of System.Random.
public static class DeterministicRandom
{
    /// <summary>
    /// Every method here shares this state, and Next advances it by a fixed constant before mixing,
    /// so the same seed always gives the same sequence.
    /// </summary>
    static ulong s_state;

    // splitmix64
    public static void Seed(int seed) { s_state = (ulong)seed; Next(); }

    public static ulong GetState() { return s_state; }
    public static void SetState(ulong state) { s_state = state; }

    public static float Range(float min, float max)
    {
        // U(0,1) from the top 53 bits.
        double u = (Next() >> 11) * (1.0 / 9007199254740992.0);
        return min + (float)(u * (max - min));
    }

    public static int Range(int min, int maxExclusive)
    {
        // An empty or inverted range returns min, which also keeps the modulo below from dividing
        // by zero.
        if (min >= maxExclusive) return min;
        ulong r = Next();
        int range = maxExclusive - min;
        // For min 3 and maxExclusive 7, range is 4 and r % 4 is 0 to 3, giving 3 to 6.
        return min + (int)(r % (ulong)range);
    }

    static ulong Next()
    {
        const ulong phi = 0x9E3779B97F4A7C15UL;
        s_state = s_state + phi;
        ulong z = s_state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }
    public static void ResetForTest() { s_state = 0; }
}
