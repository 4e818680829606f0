/*
 * Drives a particle system's velocity-over-lifetime from a shared progress value. SetProgress
 * eases the progress through the current curve, maps the result into speedRange and scales the
 * normalized start direction by it. Run and Stop only swap which curve is used, so the switch
 * shows on the next SetProgress call.
 */
using UnityEngine;

namespace RocketGame.Bg
{
    [RequireComponent(typeof(ParticleSystem))]
    public class BackgroundStars : MonoBehaviour, IObjectProgress
    {
        public Vector2 directionStart;
        public Vector2 speedRange;
        public AnimationCurve easingPlay;
        public AnimationCurve easingStop;
        private AnimationCurve _easingCurrent;
        private ParticleSystem _ps;
        private ParticleSystem.VelocityOverLifetimeModule _velocityOverLifetimeModule;

        private void Awake()
        {
            _ps = GetComponent<ParticleSystem>();
            _easingCurrent = easingPlay;
            // The module is a handle that writes through to the particle system, so setting its
            // multipliers later changes the live system.
            _velocityOverLifetimeModule = _ps.velocityOverLifetime;
            // After normalizing, speedRange alone sets the speed magnitude. A zero vector stays
            // zero and keeps the stars still.
            directionStart.Normalize();
        }

        public void SetProgress(float globalProgress)
        {
            // Example: speedRange (2, 10) and a curve value of 0.5 give a speed of 6, split
            // between x and y by the direction.
            var speedRate = Mathf.Lerp(speedRange.x, speedRange.y, _easingCurrent.Evaluate(globalProgress));
            _velocityOverLifetimeModule.xMultiplier = speedRate * directionStart.x;
            _velocityOverLifetimeModule.yMultiplier = speedRate * directionStart.y;
        }

        public void Run()
        {
            _easingCurrent = easingPlay;
        }

        public void Stop()
        {
            _easingCurrent = easingStop;
        }

        public void ResetThis()
        {
        }
    }
}
