/*
 * Sets up the rocket game's global model and main state machine, then advances it every frame.
 * Awake creates the settings model with an empty pilot state and a player limit of 8, binds the
 * per-seat payout drop, and builds the FSM with four main states plus service states. Start begins
 * at the Init state and hides the cursor. The three status overrides all raise one OnStateChanged
 * event, leaving each main state to read the model state and decide whether to switch.
 */
using log4net.Appender;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using RocketGame.UI.State;
using FruitSlots.InternalFruit;
using SolreTec;
using UnityEngine;
using ILog = org.ElvoMex.Core.Logging.ILog;

namespace RocketGame.FsmMain
{
    public class RocketGameMain : ARocketStateBehaviour
    {
        [SerializeField] private UFODrop _ufoDrop;

        public RocketGameMain()
        {
            AddAwake(Init);
            AddStart(StartFsm);
            AddDestroy(ReturnCursor);
            AddUpdate(UpdateFsm);
        }

        private void Init()
        {
            // Created before the FSM, so the states built next find State and MaxPlayerCount
            // already in the model.
            Settings.Model = new SolreTec.Common.GameComponents.GameModel(new()
            {
                {"State", new ZalmeNo.Internal.Proto.QuadaNia.PPilotState()},
                {"MaxPlayerCount", 8}
            });
            // A seat's cash-out sends the payout drop to its panel; bots have no panel.
            Settings.Model.EventManager.Bind<long, string, SolreTec.Common.Device.APlayerDevice>("OnManDrop", (win, _, player) =>
            {
                if (player != null) _ufoDrop.Init(new[] { new UFODrop.UFOPlData { PlayerID = (uint)player.PlayerIndex, Amount = win } });
            });
            Settings.Fsm = new FSM();
            CreateFsm(Settings.Fsm);
        }

        protected virtual void CreateFsm(FSM fsm)
        {
            fsm.Add(new FsmMain.SInitRocket());
            fsm.Add(new FsmMain.SReady());
            fsm.Add(new FsmMain.SPlay());
            fsm.Add(new FsmMain.SLose());
            // Service states are added to Settings.Fsm rather than the fsm argument; both are the
            // same object only when called from Init.
            Settings.Fsm.AddServiceStates();
        }

        private void StartFsm()
        {
            Settings.Fsm.Start("Init");
            Cursor.visible = false;
        }

        /// <summary>
        /// The cursor is shown again on destroy unless test mode is on.
        /// </summary>
        public void ReturnCursor()
        {
            if (!Cfg.TestMode)
            {
                Cursor.visible = true;
            }
        }

        private void UpdateFsm()
        {
            // Skips the tick while no FSM is set.
            Settings.Fsm?.DoUpdate(Time.deltaTime);
        }

        protected override void SetBetStatus()
        {
            Settings.Fsm.Invoke("OnStateChanged");
        }

        protected override void SetPlayStatus()
        {
            Settings.Fsm.Invoke("OnStateChanged");
        }

        protected override void SetLoseStatus()
        {
            Settings.Fsm.Invoke("OnStateChanged");
        }
    }
}
