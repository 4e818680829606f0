/*
 * Per-player countdown panel. Phase changes from ARocketStateBehaviour restart the SimpleTimer
 * with the seconds left. SetSkin records the player status and picks a skin entry from states, and
 * CheckNeedShow then closes the panel or queues OpenAnim on Path. _isOpened keeps the open and
 * close animations from replaying.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketGame.UI.State;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI
{
    public class RocketPlayerTimer : ARocketStateBehaviour
    {
        [SerializeField] private TMPro.TMP_Text textTimer;
        [SerializeField] private SimpleTimer timer;
        [SerializeField] private List<PilotPlayerTimerData> states;

        [SerializeField] private AxAnim open;
        [SerializeField] private AxAnim close;
        [SerializeField] private AxAnim changeState;

        [SerializeField] private Image bg;

        private PilotPlayerTimerData _currentState;
        private EPilotPlayerStateType _currentStatus;
        private bool _isOpened;

        #region Init

        public RocketPlayerTimer()
        {
            AddAwake(AwakeThis);
        }

        void AwakeThis()
        {
            // A Path exists from the start so CheckNeedShow can append to it. The hard close hides
            // the panel even though _isOpened starts false.
            Path = CPath.Create();
            
            CloseAnim(true);
        }
        
        
        #endregion

        
        #region Types

        protected override void SetBetStatus()
        {
            // Converts milliseconds to seconds, so 12500 ms left gives 12.5.
            timer.Play((StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000.0);

            CheckNeedShow();
        }

        protected override void SetPlayStatus()
        {
            Stop();
        }

        protected override void SetLoseStatus()
        {
            timer.Play((StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000.0);

            CheckNeedShow();
        }

        #endregion

        #region Control

        public void SetSkin(EPilotPlayerStateType statusType)
        {
            _currentStatus = statusType;

            // The first entry listing the status wins. If none matches, or the entry is unchanged,
            // nothing else runs, so CheckNeedShow is skipped even when the status changed.
            var state = states.FirstOrDefault(s => s.types.Contains(statusType));

            if (state == null || _currentState == state) return;

            _currentState = state;

            switch (statusType)
            {
                case EPilotPlayerStateType.Grab:
                case EPilotPlayerStateType.Win:
                    Stop();
                    // Grab and Win close the panel and replace Path with a 1.5 s wait, so an
                    // OpenAnim queued by a later status is appended after it.
                    Path = CPath.Create().Wait(1.5f);

                    break;
            }

            CheckNeedShow();
        }

        #endregion

        #region Base

        void CheckNeedShow()
        {
            if (_currentState == null) return;

            switch (_currentStatus)
            {
                case EPilotPlayerStateType.Empty:
                case EPilotPlayerStateType.Ready:
                case EPilotPlayerStateType.Play:
                case EPilotPlayerStateType.Win:
                case EPilotPlayerStateType.Jp:
                    Stop();
                    break;
                case EPilotPlayerStateType.WaitPlay:
                case EPilotPlayerStateType.WinInfo:
                case EPilotPlayerStateType.Lose:
                    (Path ?? (Path = CPath.Create())).Action(OpenAnim);
                    break;
            }
        }

        void Stop()
        {
            CloseAnim();
        }

        void OpenAnim()
        {
            // This check runs when the queued action runs. An open queued earlier is dropped if
            // the panel is already open or the game has reached Play.
            if (_isOpened || StateCurrent.GameState == PEventGameState.Play) return;

            textTimer.fontMaterial = _currentState.font;
            bg.sprite = _currentState.bg;

            _isOpened = true;
            open.Play();
        }

        void CloseAnim(bool hard = false)
        {
            if (!_isOpened && !hard) return;

            _isOpened = false;
            close.Play();
        }

        #endregion

        #region Types

        [System.Serializable]
        class PilotPlayerTimerData
        {
            public List<EPilotPlayerStateType> types;
            public Material font;
            public Sprite bg;
        }

        #endregion
    }
}
