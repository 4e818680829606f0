using System;
using org.ElvoMex.Core.Path;

namespace org.ElvoMex.Tools.Anims
{
    public static class EasingTools
    {
        /// <summary>
        /// The EasingPath step of that easing, called as f(path, time, from, to, action).
        /// </summary>
        public static Func<CPath, float, float, float, CPathEasingAction, CPath> GetEasingFunc(EEasingType type) =>
            (path, time, from, to, action) => EasingPath.Easing(path, type, time, from, to, action);

        /// <summary>
        /// Maps progress 0..1 to eased progress 0..1.
        /// </summary>
        internal static float Ease(EEasingType type, float p) => type switch
        {
            EEasingType.QuadEaseIn => p * p,
            EEasingType.CubicEaseIn => p * p * p,
            EEasingType.CubicEaseOut => (p - 1) * (p - 1) * (p - 1) + 1,
            EEasingType.CircEaseIn => 1 - MathF.Sqrt(1 - p * p),
            EEasingType.CircEaseOut => MathF.Sqrt((2 - p) * p),
            _ => p
        };
    }
}
