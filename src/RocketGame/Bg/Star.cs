/*
 * A FlyObject whose color changes also tint its trail, so the trail follows the progress gradient.
 */
using UnityEngine;

namespace RocketGame.Bg
{
    public class Star : FlyObject
    {
        [SerializeField] private Trail _trail;

        /// <summary>
        /// The base color is applied before the trail's.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);

            _trail.SetColor(color);
        }
    }
}
