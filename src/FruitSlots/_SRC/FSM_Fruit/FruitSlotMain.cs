/*
 * Bootstraps the fruit-slot game. On Awake it builds the shared model and the main state machine;
 * on Start it enters "Init" and subscribes to events; each frame it advances the machine. It also
 * forwards game events to the per-player machines and keeps a short list of recently activated
 * state ids.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using UnityEngine;
using SolreTec;
using SolreTec.Common.GameComponents;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class FruitSlotMain : Binder
	{
		/// <summary>
		/// This same list instance is stored in the model, so it is changed in place and then
		/// announced with Model.Refresh instead of being set again.
		/// </summary>
		private readonly List<ulong> _activatedStates = new List<ulong>();

		public FruitSlotMain()
		{
			AddAwake(Init);
			AddStart(StartFsm);
			AddUpdate(UpdateFsm);
		}

		private void Init()
		{
			var settings = new Dictionary<string, object>()
			{
				{ "MaxPlayerCount", 5 },
			};
			Settings.Model = new GameModel(settings);
			Settings.Fsm = new FSM();
			Model.Set("StateActivatedList", _activatedStates);
			CreateFsm(Settings.Fsm);
		}

		protected virtual void CreateFsm(FSM fsm)
		{
			fsm.Add(new SInitFruit(), "");
			fsm.Add(new SReadyFruit(), "");
			fsm.Add(new SWaitRoundFruit(), "");
			fsm.Add(new SPlayStartFruit(), "");
			fsm.Add(new SPlayStopFruit(), "");
			fsm.Add(new SWinFruit(), "");
			CommonUtils.AddServiceStates(fsm);
		}

		private void StartFsm()
		{
			Settings.Fsm.Start("Init");
			Cursor.visible = false;
			this.AutoBind<PGameEvent>("OnGameEvent", SendFruitSlotEvent);
			this.AutoBind<ulong>("OnStateActivated", OnStateActivated);
		}

		private void SendFruitSlotEvent(PGameEvent slotEvent)
		{
			// If the model has no "playerfsms" entry, an empty list is used and the event reaches
			// no machine.
			var fsms = Model.Get("playerfsms", new List<FSM>());
			fsms.ForEach(fsm => fsm.Invoke("OnGameEvent", slotEvent));
		}

		private void UpdateFsm()
		{
			Settings.Fsm?.DoUpdate(Time.deltaTime);
		}

		private void OnStateActivated(ulong stateId)
		{
			if (_activatedStates.Contains(stateId)) return;
			// A duplicate id returns earlier. Once more than three ids are held, the oldest is
			// dropped before the new one is added, so the list never exceeds four.
			if (_activatedStates.Count > 3)
				_activatedStates.RemoveAt(0);
			_activatedStates.Add(stateId);
			Model.Refresh("StateActivatedList");
			Settings.Fsm.Invoke("OnStateActivatedListChanged");
		}
	}
}
