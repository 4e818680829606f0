/*
 * Shows the jackpot space object only when the model holds more jackpots than the configured
 * count, and re-checks on every jackpot change.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Utils;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;

namespace RocketGame._SRC.PilotCommon.Components
{
    public class RocketJpSpaceEnabler : Binder
    {
        [SerializeField] private GameObject _jpSpace;

        [SerializeField] private int _countJp = 2;

        public RocketJpSpaceEnabler()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            OnJackpotsChanged();
            AutoBind("OnJackpotsChanged", OnJackpotsChanged);
        }

        private void OnJackpotsChanged()
        {
            var currentJackpots = Model.GetList<PEventJackpot>("Jackpots", new List<PEventJackpot>());
            // Strict greater-than: with the default of 2, two jackpots hide the object and three
            // show it; a missing list counts as empty.
            _jpSpace.SetActive(currentJackpots.Count > _countJp);
        }
    }
}
