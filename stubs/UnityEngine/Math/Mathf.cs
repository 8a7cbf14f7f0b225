// Stand-in for Unity's Mathf (engine): float maths with the members the game uses.
// Unity-specific: Lerp/LerpAngle clamp t to 0..1; PingPong bounces t between 0 and length.
using M = System.MathF;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = 3.14159274f;
        public const float Rad2Deg = 57.29578f;

        public static float Abs(float f) => M.Abs(f);
        public static float Sin(float f) => M.Sin(f);
        public static float Cos(float f) => M.Cos(f);
        public static float Atan2(float y, float x) => M.Atan2(y, x);
        public static float Pow(float f, float p) => M.Pow(f, p);
        public static float Floor(float f) => M.Floor(f);
        public static float Ceil(float f) => M.Ceiling(f);
        public static float Sqrt(float f) => M.Sqrt(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float LerpAngle(float a, float b, float t)
        {
            float d = Repeat(b - a, 360f);
            return a + (d > 180f ? d - 360f : d) * Clamp(t, 0f, 1f);
        }
        public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360f); return d > 180f ? d - 360f : d; }
        public static float PingPong(float t, float length) { t = Repeat(t, length * 2f); return length - Abs(t - length); }
        static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
    }
}
