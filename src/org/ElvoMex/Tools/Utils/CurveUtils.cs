/*
 * Extension methods that return the time of the key with the highest or lowest value. Ties go to
 * the first such key, and a curve with no keys throws.
 */
using System.Linq;
using UnityEngine;

namespace org.ElvoMex.Tools.Utils
{
    public static class CurveUtils
    {
        public static float GetTimeFromMaxValue(this AnimationCurve curve)
        {
            return curve.keys.OrderByDescending(key => key.value).First().time;
        }
        
        public static float GetTimeFromMinValue(this AnimationCurve curve)
        {
            return curve.keys.OrderBy(key => key.value).First().time;
        }
    }
}
