// Stand-in for UnityEngine.Random: a seeded generator.
namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random s_Rng = new System.Random();
        static int s_Seed = System.Environment.TickCount;
        public partial struct State { internal int seed; }
        /// <summary>
        /// Values come from System.Random, so a seed gives a different sequence than the same seed
        /// in Unity.
        /// </summary>
        public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }
        public static float value => (float)s_Rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_Rng.NextDouble() * (maxInclusive - minInclusive);
        public static Color ColorHSV() => ColorHSV(0, 1, 0, 1, 0, 1, 1, 1);
        public static Color ColorHSV(float hMin, float hMax) => ColorHSV(hMin, hMax, 0, 1, 0, 1, 1, 1);
        public static Color ColorHSV(float hMin, float hMax, float sMin, float sMax) => ColorHSV(hMin, hMax, sMin, sMax, 0, 1, 1, 1);
        public static Color ColorHSV(float hMin, float hMax, float sMin, float sMax, float vMin, float vMax) => ColorHSV(hMin, hMax, sMin, sMax, vMin, vMax, 1, 1);
        public static Color ColorHSV(float hMin, float hMax, float sMin, float sMax, float vMin, float vMax, float aMin, float aMax)
        {
            var c = Color.HSVToRGB(Mathf.Lerp(hMin, hMax, value), Mathf.Lerp(sMin, sMax, value), Mathf.Lerp(vMin, vMax, value), true);
            c.a = Mathf.Lerp(aMin, aMax, value); return c;
        }
    }
}
