/*
 * Extends the sector button with a per-player PlayButtonAnim flag. When the flag is set, the label
 * moves under the ready-bets container and a glow plays. Otherwise the label returns to the
 * standard container and the glow stops. Bind applies the current flag once, so the button matches
 * the model at once.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using UnityEngine;
using UnityEngine.UI;

namespace FruitSlots._SRC
{
    public class FruitPlayerSectorButtonPlay : FruitPlayerSectorButton
    {
        [SerializeField] private AnimCore.AxAnim _glowAnim; 
        [SerializeField] private Transform _containerTextStandard;
        [SerializeField] private Transform _containerTextReadyBets;
        [SerializeField] private Transform _text;
        
        protected override void Bind()
        {
            base.Bind();
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "PlayButtonAnim")), OnPlayButtonAnimChanged);
            OnPlayButtonAnimChanged();
        }

        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "PlayButtonAnim")), OnPlayButtonAnimChanged);
        }

        private void OnPlayButtonAnimChanged()
        {
            if (Model.GetBool(CommonUtils.Field(Index, "PlayButtonAnim"), false))
            {
                // SetParent with one argument keeps the label's world position while changing its
                // parent.
                _text.SetParent(_containerTextReadyBets);
                _glowAnim.Play();
            }
            else
            {
                _text.SetParent(_containerTextStandard);
                _glowAnim.Stop();
            }
        }
    }
}
