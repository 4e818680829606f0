/*
 * Test assigns a new CPath to Path and passes it, time, 0, 1 and a callback to the chosen easing
 * function. The callback evaluates the gradient at each value, tints the icon, and shows rate and
 * current in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims;

namespace org.ElvoMex.Tools
{
    public class GradientCustomTest : MonoBehaviourTool
    {
        [SerializeField] private Image icon;
        [SerializeField] private GradientCustom gradient;


        public Color current;
        public float rate = 0;

        void Test(float time = 1, EEasingType easing = EEasingType.Linear)
        {
            Path = CPath.Create();

            EasingTools.GetEasingFunc(easing)(Path, time, 0f, 1f, (f) =>
            {
                rate = f;
                current = gradient.Evaluate(rate);
                icon.color = current;
            });
        }
    }
}
