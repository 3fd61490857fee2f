// Stand-in for the Unity engine, the host of this code: it is not the engine. An own seeded
// generator (xorshift128): the same seed gives the same sequence, and the state can be saved and
// restored.
using System;

namespace UnityEngine
{
    public static class Random
    {
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        private static State s_state;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static State state { get => s_state; set => s_state = value; }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s_state.s0 = s;
            s_state.s1 = s = s * 1812433253u + 1;
            s_state.s2 = s = s * 1812433253u + 1;
            s_state.s3 = s * 1812433253u + 1;
        }

        private static uint Next()
        {
            uint t = s_state.s0 ^ (s_state.s0 << 11);
            s_state.s0 = s_state.s1;
            s_state.s1 = s_state.s2;
            s_state.s2 = s_state.s3;
            s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t ^ (t >> 8);
            return s_state.s3;
        }

        /// <summary>A number from 0 to 1, both included.</summary>
        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }
}
