using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims;
using UnityEngine;

namespace org.ElvoMex.Tools.Games.Common.Tools
{
    /// <summary>
    /// Eases the object's local scale.
    /// </summary>
    public class ScaleModule : MonoBehaviourTool
    {
        public void SetScaleHard(Vector3 scale)
        {
            Path = null;
            transform.localScale = scale;
        }

        /// <summary>
        /// Hard starts now from the current scale, dropping what runs; otherwise the change follows
        /// the running ones.
        /// </summary>
        public void ScaleTo(float time, Vector3 scale, EEasingType easing, bool hard)
        {
            if (hard || Path == null) Path = CPath.Create();
            var from = Vector3.zero;
            EasingTools.GetEasingFunc(easing)(Path.Action(() => from = transform.localScale), time, 0, 1,
                f => transform.localScale = Vector3.Lerp(from, scale, f));
        }
    }
}
