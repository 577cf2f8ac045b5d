// Stand-in for UnityEngine's Random: a generator (a System.Random inside).
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        private static System.Random s_Rng = new System.Random(Environment.TickCount);

        // A float in [0, 1], both ends included as in Unity.
        public static float value
        {
            get { return s_Rng.Next(0, 0x1000001) / (float)0x1000000; }
        }

        // min inclusive, max inclusive.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min inclusive, max exclusive; when max < min the result lies in (max, min], as in Unity.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)(min + (long)(s_Rng.NextDouble() * ((long)max - min)));
            return (int)(min - (long)(s_Rng.NextDouble() * ((long)min - max)));
        }
    }
}
