/*
 * Per-player plate showing whether the player is waiting or ready and whether the cancel button
 * appears. It plays a show animation based on player status. The ready and ShowWaitPlate flags
 * come from the model through Bind subscriptions. The ready flag is also re-read on every enable.
 * SetPlayerStatus is the status subscriber entry: it opens or closes the plate and sets the ready
 * text from a translation key.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using TMPro;
using UnityEngine;
using Translation = org.ElvoMex.Core.Translation;

namespace FruitSlots._SRC
{
    public class PlayerWaitPlate : AIndexedBinder, IFruitPlayerStatusSubscriber
    {
        [SerializeField] private AnimCore.AxAnim _showAnim;
        [SerializeField] private TMP_Text _waitText;
        [SerializeField] private TMP_Text _readyText;
        [SerializeField] private TMP_Text _clearBetText;
        [SerializeField] private GameObject _cancelButton;
        
        /// <summary>
        /// Last shown state, which lets ShowStatus skip repeats. It starts false, so a first hide
        /// is skipped unless it is forced.
        /// </summary>
        private bool _isShow;

        public PlayerWaitPlate() => AddEnable(OnEnableThis);

        /// <summary>
        /// Refreshes the wait and ready texts each time the object is enabled, in addition to the
        /// refresh in Bind.
        /// </summary>
        private void OnEnableThis() { OnPlayerIsReadyChanged(); }

        protected override void Bind()
        {
            base.Bind();
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "PlayerIsReady")), OnPlayerIsReadyChanged);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "ShowWaitPlate")), OnShowWaitPlateChanged);

            OnPlayerIsReadyChanged();
            OnShowWaitPlateChanged();
        }

        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "PlayerIsReady")), OnPlayerIsReadyChanged);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "ShowWaitPlate")), OnShowWaitPlateChanged);
        }

        private void OnPlayerIsReadyChanged()
        {
            var ready = Model.GetBool(CommonUtils.Field(Index, "PlayerIsReady"), false);
            // Not ready means waiting: the wait text shows and the ready text hides.
            SetWaitStatus(!ready);
        }
        
        private void OnShowWaitPlateChanged()
        {
            var show = Model.GetBool(CommonUtils.Field(Index, "ShowWaitPlate"), false);
            // The cancel button follows ShowWaitPlate and is hidden when the flag is missing.
            _cancelButton.SetActive(show);
        }

        private void SetWaitStatus(bool isWait)
        {
            _waitText.gameObject.SetActive(isWait);
            _readyText.gameObject.SetActive(!isWait);
        }

        private void ShowStatus(bool show, bool hard = false)
        {
            // hard forces the animation call even when the state is unchanged.
            if (_isShow == show && !hard)
                return;

            _isShow = show;
            
            if(show) _showAnim.Play();
            else _showAnim.Stop();
        }

        public void SetPlayerStatus(Data.EFruitPlayerStatus panelType)
        {
            switch (panelType)
            {
                // Unknown, and any status not listed, changes nothing.
                case Data.EFruitPlayerStatus.Unknown:
                    break;
                case Data.EFruitPlayerStatus.Ready:
                    // Ready always replays the hide, even if the plate is already hidden.
                    ShowStatus(false, true);
                    _readyText.text = Translation.Text.Get("app.fruit_slot.player.status.ready");
                    break;
                // Wait and Play both show the plate and use the same text component, with the
                // ready or play translation.
                case Data.EFruitPlayerStatus.Wait:
                    ShowStatus(true);
                    _readyText.text = Translation.Text.Get("app.fruit_slot.player.status.ready");
                    break;
                case Data.EFruitPlayerStatus.Play:
                    ShowStatus(true);
                    _readyText.text = Translation.Text.Get("app.fruit_slot.player.status.play");
                    break;
                // Win and Lose hide the plate but leave the text as it was.
                case Data.EFruitPlayerStatus.Win:
                case Data.EFruitPlayerStatus.Lose:
                    ShowStatus(false);
                    break;
                default:
                    break;
            }
        }
    }
}
