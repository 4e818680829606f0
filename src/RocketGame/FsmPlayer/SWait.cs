/*
 * Per-seat Wait state in the player FSM. It clears the seat status on entry and lets the player
 * step the bet index with a button or the scroll. It moves to Play as soon as a bet for this seat
 * in the current round is found. Bets arrive either from the main Play state's refresh event or
 * from a check of the current bet list run by a 0.3 loop. A return to the bet phase moves the seat
 * to Ready.
 */
using System;
using System.Linq;
using FruitSlots;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common.Roulette.Widget;
using RocketGame.UI.Fsm;
using SolreTec;
using SolreTec.Common.SingleGames.Impl;
using SolreTec.Common.SingleGames.Main;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace RocketGame.FsmPlayer
{
    public class SWait : AStatePlayerBaseRocket
    {
        public override string StateName => "Wait";
        /// <summary>
        /// Time of the last accepted input, compared against DetectInactiveSeconds to drop inputs
        /// that come too soon after it.
        /// </summary>
        private DateTime _lastClick = DateTime.Now;

        public SWait(int playerIndex) : base(playerIndex)
        {
            AddEnter(EnterThis);
            AddLoop(CheckBets, 0.3f);
            Bind<SolreTec.Common.Device.ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
            Bind<PPilotBet>("OnPlayerBetRefresh", OnPlayerBetRefresh);
        }

        protected void EnterThis()
        {
            Status = EPilotPlayerStateType.Empty;
        }

        public void OnDeviceEvent(SolreTec.Common.Device.ECustomInputCode key, bool value)
        {
            if ((DateTime.Now - _lastClick).TotalMilliseconds < DetectInactiveSeconds)
            {
                return;
            }

            // Only releases (value false) are handled; presses return without restarting the
            // cool-down.
            if (value)
            {
                return;
            }

            _lastClick = DateTime.Now;

            switch (key)
            {
                // The double button, like any unlisted key, does nothing here but still restarts
                // the cool-down set above.
                case SolreTec.Common.Device.ECustomInputCode.DoubleButton:
                    break;

                case SolreTec.Common.Device.ECustomInputCode.SecondButton:
                    Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                    Model.EventManager.Invoke(PlayerIndex.Field("OnBetAnim"));
                    _lastClick = DateTime.Now;
                    // The second button and scroll up both raise the index by one, and scroll down
                    // lowers it by one; no bound is applied here.
                    BetIndex = BetIndex + 1;
                    break;

                case SolreTec.Common.Device.ECustomInputCode.ScrollMoveDown:
                    Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                    Model.EventManager.Invoke(PlayerIndex.Field("OnBetAnim"));
                    BetIndex = BetIndex - 1;
                    break;

                case SolreTec.Common.Device.ECustomInputCode.ScrollMoveUp:
                    Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                    Model.EventManager.Invoke(PlayerIndex.Field("OnBetAnim"));
                    BetIndex = BetIndex + 1;
                    break;

                default:
                    break;
            }
        }

        public void OnPlayerBetRefresh(PPilotBet bet)
        {
            Log.Warn($"Found un-status bet {bet}");

            SetPlayerBet(bet);
            Parent.Change("Play");
        }

        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }

        protected void CheckBets()
        {
            // Matches both the seat and the current round id, so bets from other seats or earlier
            // rounds are ignored.
            var bet = CurrentPilotBets.FirstOrDefault(b => b.Place == PlayerIndex && b.Id == State.Id);
            if (bet != null)
            {
                OnPlayerBetRefresh(bet);
            }
        }
    }
}
