/*
 * Shows the main multiplier, counting from the shown value to each Play update's value over one
 * tick. It publishes the shown value as "MainKfView" and the phase as "IsPlayState" in the model.
 * Bet resets the value to 100 and hides the text, and Win shows the final value. The text is
 * wrapped in TextMeshPro mspace tags so the digits have a fixed width.
 */
using System;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using TMPro;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Anims.AnimCore;

namespace RocketGame.UI.State
{
    public class MainKf : ARocketStateBehaviour
    {
        [SerializeField] private TMP_Text _tbKf;
        [SerializeField] private AxAnim _changePosWithStatus;
        [SerializeField] private AxAnim _openKf;
        [SerializeField] private float _mSpaceRate = 0.66f;
        
        private float _tickTime = 0.1f;
        private long _currentTargetValue = 100;
        private bool _posChanged;
        private long _currentValue = 100;

        private long CurrentValue
        {
            get => _currentValue;
            set
            {
                _currentValue = value;
                // Every change is mirrored to "MainKfView", which RocketGrab reads.
                Model.Set("MainKfView", value);
            }
        }

        #region Init

        public MainKf()
        {
            AddStart(StartInit);
        }

        protected void StartInit()
        {
            SetTextKf("");
            // Zero makes the first Play update differ, even at 100, so the first tween starts.
            _currentTargetValue = 0;
            AutoBind("OnTickTimeChanged", OnTickTimeChanged);
        }

        public void OnTickTimeChanged()
        {
            // Converts milliseconds to seconds, so the default 200 gives 0.2 s. 0.1 s is used
            // until this runs.
            _tickTime = Model.GetLong("TickTime", 200) / 1000f;
        }

        #endregion
        
        
        #region Types

        protected override void ApplyState(PPilotState state)
        {
            base.ApplyState(state);

            Model.Set("IsPlayState", state.GameState == PEventGameState.Play);
            if (state.GameState == PEventGameState.Play)
            {
                // The position animation runs once per round, at a value of 300 or more.
                // SetBetStatus resets the flag.
                if(!_posChanged && state.Value >= 300)
                {
                    _posChanged = true;
                    _changePosWithStatus.Play();
                }
                
                TickIntervals((long) state.Value);
            }
        }

        protected override void SetBetStatus()
        {
            CurrentValue = 100;
            Path = null;
            SetTextKf("");
            _posChanged = false;
            _changePosWithStatus.ResetThis();
            _openKf.ResetThis();
        }

        protected override void SetPlayStatus()
        {
            Model.Set("IsPlayState", true);
            _openKf.Play();
        }

        protected override void SetLoseStatus()
        {
            Path = null;
            SetTextKf(Text.Get("app.values.format.kf", (long) StateCurrent.Value));
        }

        #endregion

        #region base

        void TickIntervals(long targetValue)
        {
            // Passing the same target again does not restart the running tween.
            if (_currentTargetValue == targetValue) return;

            _currentTargetValue = targetValue;
            
            var lastTargetValue = CurrentValue;

            // With 150 shown and a target of 230, the tween passes through the values between them
            // over _tickTime and never shows less than 100.
            Path = CPath.Create().EasingLinear(_tickTime, lastTargetValue, targetValue, f =>
            {
                CurrentValue = Math.Max((long) f, 100);

                SetTextKf(Text.Get("app.values.format.kf", CurrentValue));
            });
        }

        void SetTextKf(string text)
        {
            var isActive = !string.IsNullOrEmpty(text);

            _tbKf.gameObject.SetActive(isActive);
            
            if (isActive)
            {
                // The dot is left outside mspace, so "1.25" at fontSize 50 becomes
                // <mspace=33>1</mspace>.<mspace=33>25</mspace>.
                var str = text.Replace(".", $"</mspace>.<mspace={_tbKf.fontSize * _mSpaceRate}>");

                str = $"<mspace={_tbKf.fontSize * _mSpaceRate}>{str}</mspace>";
                _tbKf.text = str;
            }
        }

        #endregion
    }
}
