/*
 * Shows the model's bet cost as translated, formatted tooltip text, refreshing when the bet cost
 * or the value format changes.
 */
using TMPro;
using UnityEngine;

using org.ElvoMex.Core;
using Translation = org.ElvoMex.Core.Translation;
using SolreTec;
using static org.ElvoMex.Tools.Constants;

namespace FruitSlots._SRC
{
	public class BetTooltip : Binder
	{
		[SerializeField] private TMP_Text betText;

		public BetTooltip()
		{
			AddStart(PerformStart);
			AddDestroy(PerformDestroy);
		}

		void PerformStart()
		{
			AutoBind("OnBetCostChanged", UpdateBetCost);
			// Bound by hand on the settings model, so PerformDestroy unbinds the same event and
			// handler to stop updates after this object is gone.
			Settings.Model.EventManager.Bind(OnChanged("ValueFormat"), UpdateBetCost);

			UpdateBetCost();
		}

		void UpdateBetCost()
		{
			var betCost = Model.GetInt("BetCost");

			betText.text = Translation.Text.Get("app.fruit_slot.bet_count", GameUtils.FormatValue(betCost));
		}

		void PerformDestroy()
		{
			Settings.Model.EventManager.UnBind(OnChanged("ValueFormat"), UpdateBetCost);
		}
	}
}
