using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims;
using UnityEngine;
using UnityEngine.UI;

namespace org.ElvoMex.Tools.Games.Common.Tools
{
    /// <summary>
    /// Eases the colour of the object's Graphic.
    /// </summary>
    public class ColorModule : MonoBehaviourTool
    {
        /// <summary>
        /// Hard starts now from the current colour, dropping what runs; otherwise the change
        /// follows the running ones.
        /// </summary>
        public void SetColor(float time, Color color, EEasingType easing, bool hard)
        {
            var graphic = GetComponent<Graphic>();
            if (hard || Path == null) Path = CPath.Create();
            var from = color;
            EasingTools.GetEasingFunc(easing)(Path.Action(() => from = graphic.color), time, 0, 1,
                f => graphic.color = Color.Lerp(from, color, f));
        }
    }
}
