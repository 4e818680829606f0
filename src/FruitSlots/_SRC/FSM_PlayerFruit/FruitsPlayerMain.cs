/*
 * Player component that builds this player's state machine from thirteen fruit and risk states and
 * starts it in the init state. It forwards model events into the machine by name. At Awake it
 * collects the status subscribers, then pushes every PlayerStatus change to each of them. It also
 * shows or hides this player's tooltip and sets a per-player visibility flag as the object is
 * enabled or disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using FruitSlots._SRC.Data;
using FruitSlots._SRC.FSM_PlayerFruit;
using FruitSlots._SRC.FSM_PlayerFruit.MiniGame;
using FruitSlots._SRC.FSM_TicketGame;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Tools;
using UnityEngine;

using static SolreTec.CommonUtils;
using SolreTec.SingleGameCommon.Players;
using FruitSlots._SRC.Managers;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    public class FruitsPlayerMain : PlayerMain
    {
        [SerializeField]
        private RectTransform winTarget;
        [SerializeField]
        private TooltipsList _tooltipsList;

        private List<IFruitPlayerStatusSubscriber> _statusSubscribers;

        #region State Machine

        /// <summary>
        /// The enable hook can run before an index is assigned. ActivateTooltip returns early while
        /// Index is zero or less, so SetIndexToComponents calls it again.
        /// </summary>
        public FruitsPlayerMain()
        {
            AddAwake(GetStateSubscribes);
            AddEnable(ActivateTooltip);
            AddDisable(DisableThis);
        }

        protected void GetStateSubscribes()
        {
            // Includes inactive children and this object itself, then adds any components on this
            // object not found yet, so every status subscriber is found once at Awake.
            _statusSubscribers = GetComponentsInChildren<IFruitPlayerStatusSubscriber>(true).ToList();
            _statusSubscribers.AddRange(GetComponents<IFruitPlayerStatusSubscriber>().Except(_statusSubscribers));
            DisconnectMessage.SetDisconnect(false);
        }
        
        protected override void BindOnStart()
        {
            base.BindOnStart();
            
            this.AutoBind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
        }

        /// <summary>
        /// All states get the same player index, and the machine starts in the init state.
        /// </summary>
        protected override FSM CreatePlayerFsm(int playerIndex)
        {
            var fsm = new FSM();
            fsm.Add(new SPInitFruit(playerIndex));
            fsm.Add(new SPReadyFruit(playerIndex));
            fsm.Add(new SPErrorFruit(playerIndex));
            fsm.Add(new SPBetReadyFruit(playerIndex));
            fsm.Add(new SPBetRoundNext(playerIndex));
            fsm.Add(new SPPlayFruit(playerIndex));
            fsm.Add(new SPLoseFruit(playerIndex));
            fsm.Add(new SPWin(playerIndex));
            
            fsm.Add(new SPRiskReady(playerIndex));
            fsm.Add(new SPRiskWait(playerIndex));
            fsm.Add(new SPRiskResult(playerIndex));
            fsm.Add(new SPRiskLose(playerIndex));
            fsm.Add(new SPRiskWin(playerIndex));
            
            fsm.Start(InitFruitS.Name);
            
            return fsm;
        }
        #endregion

        #region On User Events

        protected override void SetIndexToComponents()
        {
            base.SetIndexToComponents();
            ActivateTooltip();
        }

        protected override void Bind()
        {
            base.Bind();
            
            // Unbind removes these two handlers with the same keys, so the two lists must change
            // together.
            Model.EventManager.Bind(Constants.OnChanged(Field("PlayerStatus")), OnPlayerStatusChanged);
            Model.EventManager.Bind<long>(Event("WinOffset"), WinOffset);
        }

        protected override void Unbind()
        {
            base.Unbind();
            
            Model.EventManager.UnBind(Constants.OnChanged(Field("PlayerStatus")), OnPlayerStatusChanged);
            Model.EventManager.UnBind<long>(Event("WinOffset"), WinOffset);
        }
        
        #endregion
        
        #region Player FSM Subscribers

        private void OnGameStatusChanged(EFruitGameStatus fruitGameStatus)
        {
            // The event keeps its name inside the machine, so a state that binds
            // "OnGameStatusChanged", such as SPReadyFruit, receives it.
            Fsm.Invoke("OnGameStatusChanged", fruitGameStatus);
        }
        
        private void WinOffset(long offset)
        {
            // This is renamed to "OnWinOffset" for the states. SPRiskReady reacts to it through
            // AfterOnWinOffset.
            Fsm.Invoke("OnWinOffset", offset);
        }

        #endregion

        private void OnPlayerStatusChanged()
        {
            // Falls back to Unknown when the field has no value yet.
            var status = Model.Get(Field("PlayerStatus"), EFruitPlayerStatus.Unknown);
            _statusSubscribers.ForEach(s => s.SetPlayerStatus(status));
        }

        private void ActivateTooltip()
        {
            // Nothing is shown until the player has a positive index.
            if (Index <= 0) return;
            _tooltipsList.GetTooltip(Index).Initialize(Index, winTarget);
            _tooltipsList.RefreshList();
            // The flag key includes the index, for example "P2PlayerVisible". DisableThis sets the
            // same key back to false.
            Model.Set($"P{Index}PlayerVisible", true);
            Model.EventManager.Invoke("OnChangePlayerVisible", Index, true);
        }
        
        private void DisableThis()
        {
            _tooltipsList.GetTooltip(Index).Disable();
            _tooltipsList.RefreshList();
            Model.Set($"P{Index}PlayerVisible", false);
            Model.EventManager.Invoke("OnChangePlayerVisible", Index, false);
        }
    }
}
