/*
 * Shows jackpot names and accumulated amounts on a fixed array of controllers. It updates on start
 * and whenever the jackpot list changes.
 */
using org.ElvoMex.Core;
using SolreTec;
using ZalmeNo.Internal.Proto.QuadaNia;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace FruitSlots._SRC
{
    public class JackpotManager : Binder
    {
        [SerializeField] private JackpotController[] jackpotControllers;

        public JackpotManager() => AddStart(Binds);

        private void Binds()
        {
            AutoBind("OnJackpotsChanged", UpdateJackpots);
            UpdateJackpots();
        }

        private void UpdateJackpots()
        {
            var jackpots = Model.Get("Jackpots", (List<PEventJackpot>)null);
            // A null or empty list hides every controller.
            if (jackpots == null || jackpots.Count == 0)
            {
                Hide();
                return;
            }

            // The list is sorted by Order only when some entry sets it; when all values are zero,
            // the model order is kept.
            if (jackpots.Any(j => j.Order != 0))
                jackpots = jackpots.OrderBy(jp => jp.Order).ToList();

            // Only jackpots with a null or empty JpKey are kept for display.
            jackpots = jackpots.Where(j => string.IsNullOrEmpty(j.JpKey)).ToList();

            // Controller i gets jackpot i, and extra controllers are hidden: three controllers and
            // two jackpots hide the third. Jackpots beyond the controller count are not shown.
            for (int i = 0; i < jackpotControllers.Length; i++)
            {
                if (i <= jackpots.Count - 1)
                {
                    jackpotControllers[i].SetValue(jackpots[i].JackpotName, jackpots[i].Accumulate);
                }
                else
                {
                    jackpotControllers[i].SetActive(false);
                }
            }
        }

        private void Hide()
        {
            foreach (var jp in jackpotControllers)
            {
                jp.SetActive(false);
            }
        }
    }
}
