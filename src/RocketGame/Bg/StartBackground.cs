/*
 * Scrubs an Animator by hand. Its speed is zero, and SetAnim calls Play with a normalized time
 * read from m_TimeCurve at the current rate. While running, the rate grows each second by
 * speedPlayRate times a speed scale, up to the time of the curve's last key. Lose eases the speed
 * scale to zero so playback slows to a halt. Bet rewinds the animation and hides the child
 * objects, and play starts their fade.
 */
using System;
using System.Linq;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims;
using RocketGame.UI;
using RocketGame.UI.State;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.Bg
{
    public class StartBackground : ARocketStateBehaviour
    {
        [Header("Play")] [SerializeField] private float speedPlayRate = 1f;

        [SerializeField] private Gradient m_Gradient;
        
        [SerializeField] private Image[] m_FillImages;
        
        [SerializeField] private AnimationCurve m_TimeCurve;

        private StartedBGObject[] _startedBgObjects;

        [Header("Lose")] [SerializeField] private float timeStop;

        [SerializeField] private EEasingType easingStop;

        [Header("Reset")] [SerializeField] private float timeToStart;

        [SerializeField] private EEasingType easingReset;

        private bool _isRun;

        private Animator _animatorBg;

        private float _rate;

        private float _speedScale = 1f;

        /// <summary>
        /// Holds until StartThis replaces it with the last key time of m_TimeCurve.
        /// </summary>
        private float _ratePlayMax = 10;

        public StartBackground()
        {
            AddAwake(Init);
            AddStart(StartThis);
            AddUpdate(UpdateThis);
        }

        private void Init()
        {
            _animatorBg = GetComponent<Animator>();
            _startedBgObjects = GetComponentsInChildren<StartedBGObject>();
            // At zero speed the animator never advances on its own, and only SetAnim moves it.
            _animatorBg.speed = 0;
        }

        private void StartThis()
        {
            // The curve needs at least one key, or Last throws.
            _ratePlayMax = m_TimeCurve.keys.Last().time;
            SetAnim(0);
        }

        private void UpdateThis()
        {
            if (!_isRun || _rate > _ratePlayMax)
                return;

            // Example: a speedPlayRate of 1 and a scale of 0.5 advance the rate by half a unit per
            // second.
            SetAnim(_rate + speedPlayRate * _speedScale * Time.deltaTime);
        }

        protected override void SetBetStatus()
        {
            _isRun = false;
            SetAnim(0);
            MoveToStartPos();

            foreach (StartedBGObject obj in _startedBgObjects)
            {
                obj.Restart();
            }
        }

        protected override void SetPlayStatus()
        {
            Run();

            foreach (StartedBGObject obj in _startedBgObjects)
            {
                obj.Run();
            }
        }

        protected override void SetLoseStatus()
        {
            Stop();
        }

        #region Animations

        private void SetAnim(float value)
        {
            // The rate stays within 0.._ratePlayMax, and the curve maps it to the animator's
            // normalized time on layer 0.
            _rate = Mathf.Clamp(value, 0, _ratePlayMax);
            _animatorBg.Play(0, 0, m_TimeCurve.Evaluate(_rate));
        }

        #endregion

        #region AnimationStep

        private void Run()
        {
            _isRun = true;
            _speedScale = 1f;

            foreach (Image image in m_FillImages)
            {
                image.color = m_Gradient.Evaluate(0);
            }
        }

        private void Stop()
        {
            // Overwritten by the path's first action, so the ease starts from the scale at the
            // moment the path runs.
            var speedCurrent = 1f;

            Path = CPath.Create();

            Path.Action(() => { speedCurrent = _speedScale; });

            var easingFunc = EasingTools.GetEasingFunc(easingStop);
            easingFunc(Path, timeStop, 0, 1, new CPathEasingAction(f => { _speedScale = Mathf.Lerp(speedCurrent, 0f, f); }))
                .Action(() => { _isRun = false; });
        }

        private void MoveToStartPos()
        {
            var currentRate = _rate;
            // Zeroing the scale and the run flag keeps UpdateThis from moving the rate while the
            // path rewinds it.
            _speedScale = 0f;
            _isRun = false;

            Path = CPath.Create();

            var easingFunc = EasingTools.GetEasingFunc(easingReset);
            easingFunc(Path, timeToStart, 0, 1, new CPathEasingAction(f => { SetAnim(Mathf.Lerp(currentRate, 0, f)); }));
        }

        #endregion
    }
}
