/*
 * Moves a star along a quadratic Bezier curve between a start and a target point. The control
 * point is either passed per call or stored beforehand. ChangeActive turns the star on at once,
 * but turns it off with a delay so its visuals vanish before the object does.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using UnityEngine.UI;

namespace FruitSlots._SRC
{
    public class StarController : MonoBehaviourTool
    {
        public Image circleImage;
        public TrailRenderer trailRenderer;

        private Vector3 _controlPoint;

        /// <summary>
        /// Enabling takes effect at once and cancels a pending deactivation. Disabling hides the
        /// trail and circle first, then deactivates the object 0.7 s later.
        /// </summary>
        public void ChangeActive(bool value)
        {
            
            if (value)
            {
                // Clearing Path drops a pending deactivation left by an earlier disable.
                Path = null;
                gameObject.SetActive(true);
                trailRenderer.enabled = true;
                circleImage.enabled = true;
                return;
            }

            // Clear removes existing trail points, so the next enable does not draw a streak from
            // the old position.
            trailRenderer.Clear();
            trailRenderer.enabled = false;
            circleImage.enabled = false;
            
            Path = new CPath().Wait(0.7f).Action(() => gameObject.SetActive(false));
        }
        
        public void UpdatePosition(Vector3 startPos, Vector3 controlPoint, Vector3 targetPos, float t)
        {
            var pos = Bezier(startPos, controlPoint, targetPos, t);
            transform.position = pos;
        }
        
        /// <summary>
        /// Uses the point stored by SetControlPoint; without that call it is the default zero
        /// vector.
        /// </summary>
        public void UpdatePosition(Vector3 startPos, Vector3 targetPos, float t)
        {
            var pos = Bezier(startPos, _controlPoint, targetPos, t);
            transform.position = pos;
        }

        public void SetControlPoint(Vector3 controlPoint)
        {
            _controlPoint = controlPoint;
        }

        /// <summary>
        /// Computes (1-t)²·p0 + 2(1-t)t·p1 + t²·p2: t 0 gives p0, t 1 gives p2, and t 0.5 gives
        /// 0.25·p0 + 0.5·p1 + 0.25·p2. t is not clamped.
        /// </summary>
        private Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            var u = 1 - t;
            return u * u * p0
                   + 2 * u * t * p1
                   + t * t * p2;
        }
    }
}
