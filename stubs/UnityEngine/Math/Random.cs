// Stand-in for Unity's Random (engine): the members the game uses.
// Seeded anew at each start, as Unity does; InitState(seed) resets it (the player loop's Reset seeds 0, so tests repeat);
// a xorshift128 sequence (not Unity's own).
// Unity-specific: Range(int, int) excludes max, Range(float, float) includes both ends.
namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static Random() => InitState(System.Random.Shared.Next());

        public static void InitState(int seed)
        {
            s0 = (uint)seed; s1 = s0 * 1812433253u + 1; s2 = s1 * 1812433253u + 1; s3 = s2 * 1812433253u + 1;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }

        static float Value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * Value;

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = System.Math.Abs((long)max - min), r = Next() % span;
            return (int)(min < max ? min + r : min - r);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
