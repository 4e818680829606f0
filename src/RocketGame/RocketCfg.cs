/*
 * Fixed rocket-game timings: two constant durations and two lookups that return 0.5 whatever value
 * is passed.
 */
using UnityEngine;

namespace RocketGame
{
    public static class RocketCfg
    {
        public const float TimeManFly = 1.25f;
        public const float TimeManStay = 1.5f;

        public static float GetTimeCounterFromRate(float rate)
        {
            return 0.5f;
        }

        public static float GetTimeCounterFromValue(float rate)
        {
            return 0.5f;
        }
    }
}
