/*
 * Init state that requests the game info from the server and reports ready once a load-complete
 * event has arrived. The request clears InfoRequested on both success and failure, and sets
 * InfoApplied only on success.
 */
using FruitSlots.InternalFruit;
using SolreTec.Common.SingleGames;
using ZalmeNo.Internal.Proto.QuadaNia;
using System;
using UniRx;
using static org.ElvoMex.Core.Log;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class SInitFruit : SInit
	{
		public override string StateName => "Init";

		private bool _loadComplete;

		public SInitFruit()
		{
			Bind("OnLoadComplete", OnLoadComplete);
		}

		protected void OnLoadComplete()
		{
			_loadComplete = true;
		}

		public override void RequestGameInfo()
		{
			var req = new PInstantFruitSlotGameRequest()
			{
				Info = new PInstantFruitSlotInfo(),
			};
			IObservable<PClientResponse> observable = FruitGameClient.Instance.Request(req).Select(res =>
			{
				// A response without Info becomes an error here, so it reaches the error handler
				// instead of marking the info as applied.
				if (res.InstantFruitSlot.Info == null)
					throw new NullReferenceException("Info is NULL");
				return res;
			}).ObserveOnMainThread();
			observable.Subscribe(res =>
			{
				InfoApplied = true;
				InfoRequested = false;
			}, error =>
			{
				InfoRequested = false;
				Error(error);
			});
		}

		public override bool CheckGameReady() => _loadComplete;
	}
}
