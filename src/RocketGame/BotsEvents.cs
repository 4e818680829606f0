/*
 * Raises a drop event the first time each listed bot shows a win while the round is in play.
 * OnBotsChanged keeps a win flag per name in _history, and OnStateChanged clears it when a Bet
 * phase starts, so each name can fire at most once per round.
 */
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.QuadaNia;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RocketGame
{
    public class BotsEvents : Binder
    {
        private class HistoryPlayerBet
        {
            public bool Win { get; set; }

            public string Name { get; set; }

            public bool Self { get; set; }
        }

        private int _maxCount = 15;

        private Dictionary<string, HistoryPlayerBet> _history = new Dictionary<string, HistoryPlayerBet>();

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<List<PPilotBot>>("OnBotsChanged", OnBotsChanged);
            AutoBind<PPilotState>("OnStateChanged", OnStateChanged);
        }

        public void OnStateChanged(PPilotState state)
        {
            if (state.GameState == PEventGameState.Bet)
            {
                _history.Clear();
            }
        }

        public void OnBotsChanged(List<PPilotBot> bots)
        {
            // Only the first _maxCount entries are examined: with 20 bots and the default 15, the
            // last five are ignored.
            for (var i = 0; i < Math.Min(bots.Count, _maxCount); ++i)
            {
                var bet = bots[i];

                // Entries that carry the local client's token are skipped, so only other players
                // reach the history.
                if (bet.Token == SolreTec.Common.Internal.Client.GameClient.Instance.Token)
                {
                    continue;
                }

                if (!_history.ContainsKey(bet.Name))
                {
                    _history.Add(bet.Name, new HistoryPlayerBet()
                    {
                        Name = bet.Name,
                        Win = false
                    });
                }

                // Entries are keyed by Name, so two bots with the same name share one flag. A name
                // that reports Win 0, then 500, then 700 fires once, with 500.
                if (bet.Win > 0 && !_history[bet.Name].Win)
                {
                    _history[bet.Name].Win = true;

                    var state = Model.Get<PPilotState>("State");
                    // A missing state counts as Bet, so no event is raised before any state has
                    // arrived.
                    if ((state?.GameState ?? PEventGameState.Bet) == PEventGameState.Play)
                    {
                        org.ElvoMex.Core.Settings.Invoke(DEventManager.OnManDrop, bet.Win, "");
                    }
                }
            }
        }
    }
}
