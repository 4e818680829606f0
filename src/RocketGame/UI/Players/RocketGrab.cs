/*
 * Shows a player's grab amount: the bet from PilotBet scaled by the model's "MainKfView" value,
 * formatted and placed in an auto-sizing text. It refreshes when MainKfView changes while the
 * component is enabled, and when a new player state or device arrives. It only writes text in the
 * Play state with a bet present.
 */
using System;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using UnityEngine;
using Object = System.Object;

namespace RocketGame.UI.Players
{
    public class RocketGrab : SerializedMonoBehaviourTool, Game.IPlayerStateSubscriber, SolreTec.Common.Device.IPlayerDeviceSubscriber
    {
        private int _index;
        private EPilotPlayerStateType _stateCurrent;
        
        [SerializeField] private PilotCommon.UI.TextAutoSizer _textAutoSizer;

        #region data
        
        /// <summary>
        /// The bet is read by a key built from _index, which is -1 when no device is set.
        /// </summary>
        ZalmeNo.Internal.Proto.QuadaNia.PPilotBet PilotBet
            => Model.Get<ZalmeNo.Internal.Proto.QuadaNia.PPilotBet>(SolreTec.CommonUtils.Field(_index, "PilotBet"), default);
        
        #endregion
        
        #region init
        public RocketGrab()
        {
            AddEnable(OnEnableThis);
            AddDisable(OnDisableThis);
        }
        #endregion

        #region disabler
        private void OnEnableThis()
        {
            Model.EventManager.Bind(org.ElvoMex.Tools.Constants.OnChanged("MainKfView"), RefreshThis);
            // Refreshing right after binding picks up changes made while the component was
            // disabled.
            RefreshThis();
        }

        private void OnDisableThis()
        {
            Model.EventManager.UnBind(org.ElvoMex.Tools.Constants.OnChanged("MainKfView"), RefreshThis);
        }
        #endregion
        #region control

        private void RefreshThis()
        {
            if (_stateCurrent != EPilotPlayerStateType.Play || PilotBet == null)
                return;
            // The multiplier never goes below 100. Bet 40 with MainKfView 250 gives 40 * 250 / 100
            // = 100. Integer division truncates, so bet 3 at 150 gives 4.
            var value = Math.Max(100, Model.GetLong("MainKfView", 100));
            var text = SolreTec.GameUtils.FormatValue((long)PilotBet.Bet * value / 100);
            _textAutoSizer.SetText(Text.Get("app.game.grab", SolreTec.GameUtils.FormatMonospace(text, (int)(_textAutoSizer.PreferredSize*.66f))));
        }

        #endregion
        #region interfacer
        public void SetState(EPilotPlayerStateType state)
        {
            _stateCurrent = state;
            RefreshThis();
        }

        public void PlayerDeviceUpdate(SolreTec.Common.Device.APlayerDevice device)
        {
            _index = device?.PlayerIndex ?? -1;
            RefreshThis();
        }

        #endregion
    }
}
