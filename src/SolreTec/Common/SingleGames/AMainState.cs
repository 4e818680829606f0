/*
 * Base state for the main state machine that relays events to the per-player state machines stored
 * in the model. Restart, disconnect and state-change events received here are re-raised on every
 * player machine in the shared list. The Help button toggles the help overlay flag.
 */
using System.Collections.Generic;
using UnityEngine;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;

namespace SolreTec.Common.SingleGames
{
    public abstract class AMainState : FSMState
    {
        /// <summary>
        /// Falls back to a new empty list when the model has no entry, so a broadcast made before
        /// any player machines are registered does nothing.
        /// </summary>
        protected List<FSM> FSMS => Model.Get("playerfsms", new List<FSM>());

        public AMainState()
        {
            Bind("OnRestartEvent", OnRestartEvent);
            Bind("OnDisconnect", OnDisconnect);
            Bind("OnStateChanged", __OnStateChanged);
            Bind<string>("OnBtn", OnBtn);
        }

        /// <summary>
        /// When no machine is stored for that index, it logs a warning and returns null, so callers
        /// must check the result.
        /// </summary>
        protected FSM GetFSM(int playerIndex)
        {
            var fsm = Model.Get($"player_{playerIndex}_fsm", (FSM) null);
            if (fsm == null)
            {
                Log.Warn($"Player {playerIndex} FSM not found!");
            }

            return fsm;
        }

        protected void InvokeAllPlayers(string eventName, params object[] args)
        {
            FSMS.ForEach(fsm =>
            {
                fsm.Invoke(eventName, args);
            });
        }

        protected void OnRestartEvent()
        {
            Log.Info("OnRestartEvent");
            InvokeAllPlayers("OnDisconnect");
        }

        protected void OnDisconnect()
        {
            Log.Info("OnDisconnectEvent");
            InvokeAllPlayers("OnDisconnect");
        }

        public void __OnStateChanged()
        {
            InvokeAllPlayers("OnStateChanged");
        }

        public void OnBtn(string btnName)
        {
            if (btnName == "Help")
            {
                Model.Set("HelpVisible", !Model.GetBool("HelpVisible"));
            }
        }
    }
}
