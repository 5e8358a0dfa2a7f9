// Stand-in for the Unity engine: the Random number source (xorshift128, seedable).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(0);
        }

        /// <summary>Restarts the sequence from a seed (the host may call it for repeatable runs).</summary>
        internal static void InitState(int seed)
        {
            uint s = (uint)seed;
            s0 = s;
            s1 = s = 1812433253u * (s ^ (s >> 30)) + 1u;
            s2 = s = 1812433253u * (s ^ (s >> 30)) + 2u;
            s3 = 1812433253u * (s ^ (s >> 30)) + 3u;
            if ((s0 | s1 | s2 | s3) == 0u) s3 = 1u;
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>A float in 0..1, both ends included.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>A float in min..max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>An int in min..max-1 (max excluded); min when both are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            }
            return minInclusive;
        }

        /// <summary>A point spread evenly over the disc of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = (float)Math.Sqrt(value);
                return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
            }
        }
    }
}
