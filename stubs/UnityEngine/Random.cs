// Stand-in for Unity's maths types: UnityEngine.Random, a seedable xorshift128 generator as Unity's.
using System;

namespace UnityEngine
{
    public sealed partial class Random
    {
        static int sSeed;
        static uint sX, sY, sZ, sW;
        static Random() { seed = Environment.TickCount; }

        public static int seed
        {
            get { return sSeed; }
            set { sSeed = value; sX = (uint)value; sY = sX * 1812433253u + 1u; sZ = sY * 1812433253u + 1u; sW = sZ * 1812433253u + 1u; }
        }

        static uint Next()
        {
            uint t = sX ^ (sX << 11);
            sX = sY; sY = sZ; sZ = sW;
            return sW = sW ^ (sW >> 19) ^ t ^ (t >> 8);
        }

        /// 0 to 1, both inclusive.
        public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }
        /// min to max, both inclusive.
        public static float Range(float min, float max) { return min + (max - min) * value; }
        /// min inclusive, max exclusive (max &lt; min counts down from min; equal bounds give min).
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + Next() % (uint)((long)max - min));
            if (min > max) return (int)(min - Next() % (uint)((long)min - max));
            return min;
        }
    }
}
