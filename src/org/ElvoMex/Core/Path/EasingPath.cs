/*
 * Six named extensions each pick an EEasingType and hand off to Easing. Easing adds one timed step
 * to the path and returns what Add returns, so easing calls chain onto the path.
 */
using org.ElvoMex.Tools.Anims;

namespace org.ElvoMex.Core.Path
{
    /// <summary>
    /// Appends a step that calls action with a value eased from `from` to `to` over `time`
    /// seconds, ending exactly at `to`.
    /// </summary>
    public static class EasingPath
    {
        public static CPath EasingLinear(this CPath path, float time, float from, float to, CPathEasingAction action) =>
            Easing(path, EEasingType.Linear, time, from, to, action);

        public static CPath EasingQuadEaseIn(this CPath path, float time, float from, float to, CPathEasingAction action) =>
            Easing(path, EEasingType.QuadEaseIn, time, from, to, action);

        public static CPath EasingCubicEaseIn(this CPath path, float time, float from, float to, CPathEasingAction action) =>
            Easing(path, EEasingType.CubicEaseIn, time, from, to, action);

        public static CPath EasingCubicEaseOut(this CPath path, float time, float from, float to, CPathEasingAction action) =>
            Easing(path, EEasingType.CubicEaseOut, time, from, to, action);

        public static CPath EasingCircEaseIn(this CPath path, float time, float from, float to, CPathEasingAction action) =>
            Easing(path, EEasingType.CircEaseIn, time, from, to, action);

        public static CPath EasingCircEaseOut(this CPath path, float time, float from, float to, CPathEasingAction action) =>
            Easing(path, EEasingType.CircEaseOut, time, from, to, action);

        /// <summary>
        /// p is the step's progress. Below 1 the action gets from + (to - from) times Ease(type,
        /// p): with from 10, to 20 and an eased value of 0.25, it gets 12.5. At p 1 or more it gets
        /// exactly to, 20 here, whatever Ease returns, so rounding never leaves the last value
        /// short.
        /// </summary>
        internal static CPath Easing(CPath path, EEasingType type, float time, float from, float to, CPathEasingAction action) =>
            path.Add(time, p => action(p >= 1 ? to : from + (to - from) * EasingTools.Ease(type, p)));
    }
}
