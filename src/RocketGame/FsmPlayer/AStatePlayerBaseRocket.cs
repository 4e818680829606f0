/*
 * Base class for a player seat in the rocket game that reacts to the shared model. On
 * "OnStateChanged" it reads the pilot state, passes it to subclasses through StateChanged, and
 * routes the Bet, Play and Win game states to the bet, play and lose hooks. Per-seat values live
 * in the model under keys built by Field. CheckBetDegradation lowers the chosen bet to fit the
 * balance, or falls back to the default bet after five minutes without input. Positive balance
 * events for the seat and changes of the default bet count as input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.SimpleRocket;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace RocketGame.FsmPlayer
{
    public abstract class AStatePlayerBaseRocket : SolreTec.Common.SingleGames.AStatePlayerBase
    {
        /// <summary>
        /// Idle limit in seconds: five minutes.
        /// </summary>
        public const double DetectInactiveSeconds = 300;

        protected AStatePlayerBaseRocket(int playerIndex) : base(playerIndex)
        {
            Bind("OnStateChanged", OnStateChanged);
            Bind<PPilotEvent>("OnPilotEvent", OnPilotEvent);
            Bind("OnBetDefaultChanged", OnBetDefaultChanged);
        }

        public PPilotState State => Model.Get<PPilotState>("State");

        public EPilotPlayerStateType Status
        {
            get => Model.Get(Field("Status"), EPilotPlayerStateType.Empty);
            set => Model.Set(Field("Status"), value);
        }

        public PPilotBet PilotBet
        {
            get => Model.Get<PPilotBet>(Field("PilotBet"));
            set => Model.Set(Field("PilotBet"), value);
        }

        public List<PPilotBet> CurrentPilotBets
        {
            get => Model.Get("PilotPlayerBets", new List<PPilotBet>());
            set => Model.Set("PilotPlayerBets", value);
        }

        /// <summary>
        /// Measured with the local clock against LastInputTime.
        /// </summary>
        protected bool BetDegradationBlock => DateTime.Now.Subtract(LastInputTime).TotalSeconds > DetectInactiveSeconds;

        #region Call + State

        public void OnStateChanged()
        {
            PPilotState state = State;
            if (state == null) return;

            StateChanged(state);

            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetState();
                    break;
                case PEventGameState.Play:
                    SetPlayState();
                    break;
                case PEventGameState.Win:
                    SetLoseState();
                    break;
            }
        }

        protected virtual void SetBetState()
        {
        }

        protected virtual void SetPlayState()
        {
        }

        protected virtual void SetLoseState()
        {
        }

        #endregion

        #region Utils

        public void CheckBetDegradation()
        {
            // After the idle limit, the default bet takes priority over any balance check.
            if (BetDegradationBlock)
            {
                SetDefaultBet();
                return;
            }

            // With no real balance, a bet at or above the default is brought down to the default,
            // and a smaller bet is kept.
            if (BalanceReal == 0 && Bet >= Model.GetInt("BetDefault"))
            {
                if (Bet != Model.GetInt("BetDefault"))
                    SetDefaultBet();
                return;
            }

            var balance = Model.GetLong(Field("Balance"));
            if (balance >= Bet)
                return;
            var betArray = Model.Get<int[]>("BetArray");
            // Example: with BetArray [10, 50, 100], a balance of 60 and a bet of 100, 50 is
            // picked. A balance of 5 leaves no bet that fits, so the smallest, 10, is used.
            var smallerBets = betArray.Where(b => balance >= b).ToList();
            var newBet = betArray.Min();
            if (smallerBets.Count != 0)
                newBet = smallerBets.Max();
            BetIndex = betArray.ToList().IndexOf(newBet);
        }

        protected virtual void StateChanged(PPilotState state)
        {
        }

        protected virtual string ReturnState() => State.GameState == PEventGameState.Bet ? "Ready" : "Wait";

        protected void SetPlayerBet(PPilotBet bet)
        {
            Log.Info(
                $"<color=green>Place bet</color> [{PlayerIndex.ToString()}] {PilotBet}], player balance=[{BalanceReal}]");
            PilotBet = bet;
            RocketUtils.InsertBot(RocketUtils.CreateBot(bet, PlayerIndex));
        }

        protected bool TryFindPlayerBet(out PPilotBet bet)
        {
            // A bet belongs to this seat when its Place equals the player index and its Id matches
            // the current state's Id.
            bet = CurrentPilotBets.FirstOrDefault(b => b.Place == PlayerIndex && b.Id == State.Id);
            return bet != null;
        }

        protected PClientRequest GetBalanceRequest()
        {
            return new PClientRequest
            {
                Module = PModule.PGamesPilot,
                PlayersCount = new PPlayersCount
                {
                    PlayerCount = (uint)Model.GetInt("PlayersCount")
                }
            };
        }

        protected void SetDefaultBet()
        {
            // The per-seat flag makes the reset happen only once, and OnBetDefaultChanged clears
            // it so a new default can be applied again.
            if (Model.GetBool(Field("SetDefaultBet"), false)) return;
            var betDefault = Model.GetInt("BetDefault");
            // A default missing from the array falls back to index 0.
            BetIndex = BetArray.Contains(betDefault) ? BetArray.IndexOf(betDefault) : 0;
            Model.Set(Field("SetDefaultBet"), true);
        }

        #endregion

        #region CallBack

        private void OnPilotEvent(PPilotEvent ev)
        {
            // Only positive balance events for this seat reset the idle timer.
            if (ev.BalanceEvent != null && ev.BalanceEvent.Place == PlayerIndex && ev.BalanceEvent.Amount > 0)
            {
                LastInputTime = DateTime.Now;
            }
        }

        private void OnBetDefaultChanged()
        {
            LastInputTime = DateTime.Now;
            Model.Set(Field("SetDefaultBet"), false);
        }

        #endregion
    }
}
