/*
 * Plays a per-player win popup when the ShowWinMessage event arrives with a big-win flag and a
 * duration. One path runs the sequence: start the animation and sound, show the chosen win object
 * after _timeToEnable, stop the animation with an out sound at time seconds, then hide the object
 * _timeToDisable later.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;

namespace FruitSlots._SRC
{
    public class WinPopup : AIndexedBinder
    {
        [SerializeField] private AnimCore.AxAnim _animator;
        [SerializeField] private GameObject _bigWin;
        [SerializeField] private GameObject _win;
        [SerializeField] private float _timeToEnable = 0.2f;
        [SerializeField] private float _timeToDisable = 0.5f;

        protected override void Bind()
        {
            base.Bind();
            Model.EventManager.Bind<bool, float>(CommonUtils.Event(Index, "ShowWinMessage"), ShowWinMessage);
        }
        
        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind<bool, float>(CommonUtils.Event(Index, "ShowWinMessage"), ShowWinMessage);
        }
        
        private void ShowWinMessage(bool big, float time)
        {
            var winObj = big ? _bigWin : _win;
            // A new win replaces the path, so the other object, whose pending hide may never run,
            // is hidden here.
            (big ? _win : _bigWin).SetActive(false);
            _animator.Play();
            Model.EventManager.Invoke("OnSoundManagerPlay", big ? "popup_bigwin" : "popup_youwin");
            // Timing with the defaults and time 3: the object appears at 0.2 s, popup_out plays
            // and the animation stops at 3 s, and the object hides at 3.5 s.
            Path = CPath.Create().Wait(_timeToEnable)
                .Action(() => winObj.SetActive(true))
                .Wait(time - _timeToEnable)
                .Action(() =>
                {
                    Model.EventManager.Invoke("OnSoundManagerPlay", "popup_out");
                    _animator.Stop();
                })
                .Wait(_timeToDisable)
                .Action(() => winObj.SetActive(false));
        }
    }
}
