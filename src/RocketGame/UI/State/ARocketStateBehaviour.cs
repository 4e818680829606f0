/*
 * Base for views driven by the "OnStateChanged" pilot state. Every update is stored and passed to
 * ApplyState. Only a change to a known GameState calls PreApplyStatus and then one of
 * SetBetStatus, SetPlayStatus or SetLoseStatus. With _hardSetPlayAfterBet, SetPlayStatus fires on
 * a timer shortly before the bet phase ends, and _isPlaying stops the real Play state from calling
 * it again.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI.State
{
    public abstract class ARocketStateBehaviour : Binder
    {
        [SerializeField] private bool _hardSetPlayAfterBet;
        [SerializeField] private float _hardSetPlayAfterBetTimeRate = 0.99f;

        private PEventGameState _status;
        private PPilotState _stateCurrent;
        private CPath _pathBetToPlay;
        private bool _isPlaying;

        protected abstract void SetBetStatus();
        protected abstract void SetPlayStatus();
        protected abstract void SetLoseStatus();

        protected PPilotState StateCurrent => _stateCurrent;
        
        protected virtual void ApplyState(PPilotState state) { }
        
        protected virtual void PreApplyStatus(PEventGameState gameStatus) { }
        
        #region Methods
        
        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PPilotState>("OnStateChanged", OnStateChanged);
        }

        protected void OnStateChanged(PPilotState state)
        {
            _stateCurrent = state;
            
            ApplyState(state);
            
            // Repeats of the same phase stop here. EventUnknown never replaces the stored phase.
            if (_status == state.GameState || state.GameState == PEventGameState.EventUnknown) return;
            _status = state.GameState;
            
            PreApplyStatus(state.GameState);
            
            // A pending bet-to-play timer is dropped on any phase change so it cannot fire in a
            // later phase.
            _pathBetToPlay?.Clear();

            if (state.GameState != PEventGameState.Play)
            {
                _isPlaying = false;
            }
            
            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetStatus();

                    if (_hardSetPlayAfterBet)
                    {
                        // For example, 10000 ms left at rate 0.99 gives a wait of 9.9 s.
                        _pathBetToPlay = CreateNewPath()
                            .Wait((state.EndTime - state.CurrentTime) / 1000f * _hardSetPlayAfterBetTimeRate)
                            .Action(() =>
                            {
                                _isPlaying = true;
                                SetPlayStatus();
                            });
                    }

                    break;
                case PEventGameState.Play:
                    if (!_isPlaying)
                    {
                        SetPlayStatus();
                    }
                    break;
                case PEventGameState.Win:
                    // The Win phase is routed to SetLoseStatus.
                    SetLoseStatus();
                    break;
                default:
                    // _status already holds the new value here.
                    Log.Error("Error: ArgumentOutOfRangeException = " + _status);
                    break;
            }
        }

        #endregion
    }
}
