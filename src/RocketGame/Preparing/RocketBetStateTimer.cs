/*
 * Countdown panel for the bet phase. Bet status opens it and runs the timer for the remaining
 * time, and play or lose status closes it. _isOpened makes repeated opens and closes do nothing
 * unless a hard close is asked for. The closing timeline runs on Path, while _pathStop stops the
 * timer a little after the close animation so the panel does not go blank mid-animation.
 */
using RocketGame.UI;
using RocketGame.UI.State;
using SolreTec.Common.Enums;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketGame.Preparing {

    public class RocketBetStateTimer : ARocketStateBehaviour {
        [SerializeField] private SimpleTimer timer;
        [SerializeField] private AxAnim open;
        [SerializeField] private AxAnim close;
        [SerializeField] private CanvasGroup alpha;
        [SerializeField] private float timeAddToClose = 0.2f;
        [SerializeField] private float timeStartDisableAlpha = 1f;

        private CPath _pathStop;
        private bool _isOpened;

        public RocketBetStateTimer() : base() {
            AddStart(StartThis);
        }

        /// <summary>
        /// A hard close at start puts the panel in its closed state whatever _isOpened says.
        /// </summary>
        private void StartThis() {
            Close(true);
        }

        protected override void SetBetStatus() {
            Open();
        }

        protected override void SetPlayStatus() {
            Close();
        }

        protected override void SetLoseStatus() {
            alpha.alpha = 0;
            Close();
        }

        private void Open() {
            if (_isOpened)
                return;

            alpha.alpha = 1;
            _isOpened = true;
            close.Stop();
            open.Play();

            StartTimer();
        }

        private void StartTimer() {
            float timeToPlay = (StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000f;
            // The final countdown sound plays through the timer's end callback.
            timer.EndCallback = PlayFinalTimerSound;
            timer.Play(timeToPlay);

            // Cancels a timer stop pending from an earlier close so it cannot stop this new
            // countdown.
            _pathStop?.Clear();
            // Close is scheduled after max(0.1, t - timeStartDisableAlpha + timeAddToClose)
            // seconds: with t = 5, 1 and 0.2 that is 4.2 s.
            Path = EasingPath.EasingQuadEaseIn(CPath.Create().Wait(Mathf.Max(0.1f, timeToPlay - timeStartDisableAlpha + timeAddToClose)).Action(() => {
                Close();
            }), timeStartDisableAlpha, 1, 0, f => alpha.alpha = f);
        }

        private void Close(bool hard = false) {
            if (!_isOpened && !hard)
                return;

            Path = null;
            _isOpened = false;
            open.Stop();
            close.Play();

            _pathStop?.Clear();
            // The timer is stopped timeStartDisableAlpha + 0.1 s after closing.
            _pathStop = CreateNewPath(false).Wait(timeStartDisableAlpha+0.1f).Action(timer.Stop);
        }

        private void PlayFinalTimerSound() {
            Model.EventManager.Invoke("OnSoundManagerPlay", "countdown_final");
        }
    }
}
