/*
 * Tints the required Image from _defaultColor toward _targetColor. An easing picked by _easingType
 * runs t from 0 to 1 over _durationAnimation, _animationCurve reshapes t, and the result feeds
 * Color.Lerp. The tint can start on enable and can loop. Disabling resets the colour and the
 * playing flag so the next Play can start.
 */
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Anims;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI
{
    [RequireComponent(typeof(Image))]
    public class ImageColorAnimator : MonoBehaviourTool
    {
        [SerializeField] private AnimationCurve _animationCurve;
        [SerializeField] private Color _defaultColor;
        [SerializeField] private Color _targetColor;
        [SerializeField] private float _durationAnimation;
        [SerializeField] private bool _loop;
        [SerializeField] private bool _playOnEnable;
        [SerializeField] private EEasingType _easingType;

        private Image _image;
        private bool _isPlaying;


        #region Init

        /// <summary>
        /// The hooks are registered in the constructor so they run with the component's Awake,
        /// enable and disable.
        /// </summary>
        public ImageColorAnimator()
        {
            AddAwake(AwakeThis);
            AddEnable(OnEnableThis);
            AddDisable(OnDisableThis);
        }

        #endregion

        void AwakeThis()
        {
            _image = GetComponent<Image>();
        }

        #region Handlers

        void OnEnableThis()
        {
            if (!_playOnEnable) return;

            Play();
        }

        void OnDisableThis()
        {
            Restart();
        }

        #endregion

        #region Control

        public void Play()
        {
            // Repeated Play calls are ignored until Restart clears the flag on disable.
            if (_isPlaying) return;
            _isPlaying = true;

            Path = CPath.Create();

            EasingTools.GetEasingFunc(_easingType)
                .Invoke(Path, _durationAnimation, 0, 1, t =>
                {
                    // For example, a curve value of 0.5 gives the colour halfway between the two.
                    _image.color = Color.Lerp(
                        _defaultColor,
                        _targetColor,
                        _animationCurve.Evaluate(t)
                    );
                })
                .Action(() => { })
                .Loop = _loop;
        }

        public void Stop()
        {
            if (!_isPlaying) return;

            Path = null;
        }

        void Restart()
        {
            Path = null;

            _isPlaying = false;
            _image.color = _defaultColor;
        }

        #endregion
    }
}
