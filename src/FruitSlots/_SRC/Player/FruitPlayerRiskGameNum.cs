/*
 * Shows a per-player number that flickers through random values during a linear ease and then
 * settles on the value from a "DoubleTargetValue" event, with a looping sound during the flicker.
 * A "SetDoubleValue" event resets the display to zero, whatever value it carries. Both events are
 * keyed by Index, so only events for this binder's player reach it.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Player
{
    public class FruitPlayerRiskGameNum : AIndexedBinder
    {
        [SerializeField] private TMP_Text _doubleText;

        private int _doubleWin;

        protected override void Bind() {
            base.Bind();
            Model.EventManager.Bind<int>(SolreTec.CommonUtils.Event(Index, "DoubleTargetValue"), PlayHiloAnim);
            Model.EventManager.Bind<int>(SolreTec.CommonUtils.Event(Index, "SetDoubleValue"), OnSetValue);
            // Starts the display at 0 so no stale value shows before the first event arrives.
            _doubleText.text = 0.ToString();
        }

        protected override void Unbind() {
            base.Unbind();
            Model.EventManager.UnBind<int>(SolreTec.CommonUtils.Event(Index, "DoubleTargetValue"), PlayHiloAnim);
            Model.EventManager.UnBind<int>(SolreTec.CommonUtils.Event(Index, "SetDoubleValue"), OnSetValue);
        }
        
        private void PlayHiloAnim(int value) {
            // Stored before the animation starts so the final Action shows the value from the
            // latest event.
            _doubleWin = value;
            Model.EventManager.Invoke("OnSoundManagerLoop", "tor_points");
            // Each eased step writes a random integer from 1 to 14, because the int overload of
            // Random.Range excludes its upper bound. The numbers are only visual noise; the Action
            // afterwards stops the loop sound and writes the real value.
            Path = EasingPath.EasingLinear(CPath.Create(), 1f, 0f, 1f, t => { _doubleText.text = Random.Range(1, 15).ToString();})
                .Action(() => {
                    Model.EventManager.Invoke("OnSoundManagerStop", "tor_points");
                    _doubleText.text = _doubleWin.ToString();
                });
        }

        private void OnSetValue(int value) {
            // The incoming value is ignored; _doubleWin is cleared so the display reads 0.
            _doubleWin = 0;
            _doubleText.text = _doubleWin.ToString();
        }
    }
}
