/*
 * Idle betting state. Every 0.5 s it moves to "WaitRound" as soon as any confirmed bet exists, or
 * otherwise to a reload state if one is named. It flags the field as idle after ten seconds, and
 * leaving clears both flags.
 */
using System;
using FruitSlots.InternalFruit;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using FruitSlots._SRC.Data;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using static SolreTec.CommonUtils;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class SReadyFruit : ASGameBaseFruit
	{
		public override string StateName => "Ready";
		public override EFruitGameStatus GameStatus => EFruitGameStatus.Bet;

		private DateTime _timeReadyStart;

		public SReadyFruit()
		{
			AddEnter(EnterThis);
			AddExit(ExitThis);
			AddLoop(CheckUpdate, 0.5f, -1f);
			AddLoop(CheckIdleActive, 0.5f, -1f);
			Bind("OnStateActivatedListChanged", CheckIdleActive);
		}

		public void EnterThis()
		{
			_timeReadyStart = DateTime.Now;
			CheckIdleActive();
		}

		private void CheckIdleActive()
		{
			// The comparison is strict: at 10.5 s after entry the flag is true, and at exactly 10
			// s it stays false.
			Model.Set("FieldIdleActive", (DateTime.Now - _timeReadyStart).TotalSeconds > 10.0);
		}

		private void CheckUpdate()
		{
			if (GetPlayerBets().Count > 0)
			{
				Parent.Change("WaitRound");
			}
			else
			{
				string stateName = GetReloadStateName();
				if (!string.IsNullOrEmpty(stateName))
				{
					Parent.Change(stateName);
				}
			}
		}

		private void ExitThis()
		{
			Model.Set("LastStateActivated", false);
			Model.Set("FieldIdleActive", false);
		}
	}
}
