using org.ElvoMex.Core.Path;
using UnityEngine;

namespace FruitSlots._SRC.Field
{
    /// <summary>
    /// A star (StarController) flying from one point to another on a curve bent toward its pool, then fading.
    /// </summary>
    public class ReelsLuckyStar : StarController
    {
        [SerializeField] private float _timePlayAnim = 0.7f;

        public float TimePlayAnim => _timePlayAnim;

        public void Play(Vector3 from, Vector3 to)
        {
            ChangeActive(true);
            SetControlPoint(transform.parent.position);
            Path = CPath.Create().EasingLinear(_timePlayAnim, 0, 1, t => UpdatePosition(from, to, t))
                .Action(() => ChangeActive(false));
        }
    }
}
