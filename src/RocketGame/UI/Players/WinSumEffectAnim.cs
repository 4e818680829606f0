/*
 * Shows a win sum in a pulsing effect. After a delay it sets the effect and text scales to zero,
 * shows them, and keeps appending pulses that grow to 1.1 and return to 1. Stop starts a short pop
 * and shrink, then hides the container. Enabling the object hides the container.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims;
using org.ElvoMex.Tools.Anims.Core;
using org.ElvoMex.Tools.Games.Common.Tools;
using TMPro;
using UnityEngine;

namespace RocketGame.UI.Players
{
    public class WinSumEffectAnim : MonoBehaviourTool
    {
        [SerializeField] private GameObject _effectContainer;
        [SerializeField] private ScaleModule _scaleEffect;
        [SerializeField] private ScaleModule _scaleText;
        [SerializeField] private TMP_Text _tValue;

        /// <summary>
        /// _timeIdle is one pulse cycle in seconds; _timeClose is the whole stop animation.
        /// </summary>
        private float _timeIdle = 1;
        private float _timeClose = .4f;

        public WinSumEffectAnim()
        {
            AddEnable(OnEnableThis);
        }

        private void OnEnableThis()
        {
            _effectContainer.SetActive(false);
        }
        
        public void Play(string text, float delay)
        {
            Path = CPath.Create()
                .Wait(delay)
                .Action(() =>
                {
                    _tValue.text = text;

                    _scaleEffect.SetScaleHard(Vector3.zero);
                    _scaleText.SetScaleHard(Vector3.zero);
                    _effectContainer.SetActive(true);
                    IdleScale(true);
                });

        }

        /// <summary>
        /// Each call appends one pulse and a wait of _timeIdle to the current path, then appends
        /// itself again, so pulses repeat while that path runs; each half of a pulse takes 0.5 s.
        /// </summary>
        private void IdleScale(bool isFirstToMax)
        {
            Path.Action(()=>
            {
                if (isFirstToMax)
                {
                    _scaleEffect.ScaleTo(_timeIdle * .5f, Vector3.one * 1.1f, EEasingType.Linear, true);
                    _scaleText.ScaleTo(_timeIdle * .5f, Vector3.one * 1.1f, EEasingType.Linear, true);
                }
                _scaleEffect.ScaleTo(_timeIdle * .5f, Vector3.one, EEasingType.Linear, false);
                _scaleText.ScaleTo(_timeIdle * .5f, Vector3.one, EEasingType.Linear, false);
            });
            Path.Wait(_timeIdle).Action(() =>
            {
                IdleScale(true);
            });
        }

        /// <summary>
        /// Starts a new path that after _timeClose hides the container and calls endAction. The pop
        /// to 1.2 takes 30% (0.12 s) and the shrink to zero 70% (0.28 s).
        /// </summary>
        public void Stop(System.Action endAction = null)
        {
            Path = CPath.Create()
                .Wait(_timeClose)
                .Action(() =>
                {
                    _effectContainer.SetActive(false);
                    endAction?.Invoke();
                });

            _scaleEffect.ScaleTo(_timeClose * .3f, Vector3.one * 1.2f, EEasingType.CircEaseOut, true);
            _scaleText.ScaleTo(_timeClose * .3f, Vector3.one * 1.2f, EEasingType.CircEaseOut, true);
            _scaleEffect.ScaleTo(_timeClose * .7f, Vector3.zero, EEasingType.CircEaseOut, false);
            _scaleText.ScaleTo(_timeClose * .7f, Vector3.zero, EEasingType.CircEaseOut, false);
        }
    }
}
