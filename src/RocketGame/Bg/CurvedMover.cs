/*
 * Moves a UI element from where it sat at Awake toward a target RectTransform along a timed path,
 * shrinks it on the way, and fires a named event when the path ends. The horizontal position is
 * interpolated linearly and the vertical one through an animation curve that may overshoot. Stop
 * does not cut the motion short. It starts a second path that eases a rate from 1 to 0, and Update
 * scales the moving path's time by that rate, so the element coasts to a halt. ResetThis drops
 * both paths and restores the stored position and scale.
 */
using System;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims;
using UnityEngine;
using UnityEngine.Serialization;

namespace RocketGame.Bg
{
    public class CurvedMover : MonoBehaviour, IObjectProgress
    {
        [SerializeField] private RectTransform _targetPoint;

        [SerializeField] private AnimationCurve _animationCurve;

        [SerializeField] private EEasingType _easingType;

        [SerializeField] private float _duration;

        /// <summary>
        /// Seconds over which _stoppingRate falls from 1 to 0 after Stop.
        /// </summary>
        [SerializeField] private float _stoppingDuration = 2f;

        /// <summary>
        /// Final scale factor relative to the default scale; 0.5 halves it at the end of the path.
        /// </summary>
        [SerializeField] private float _targetScaleOffset = 0.5f;

        [SerializeField] private string _callbackName;

        private CPath _stoppingPath;

        private CPath _movingPath;

        private RectTransform _rectTransform;

        private Vector2 _defaultPosition;

        private Vector2 _defaultScale;

        private float _globalProgress;

        /// <summary>
        /// Multiplier on the time fed to the moving path: 1 is full speed and 0 freezes it.
        /// </summary>
        private float _stoppingRate = 1f;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _defaultPosition = _rectTransform.anchoredPosition;
            _defaultScale = _rectTransform.localScale;
            _movingPath = CPath.Create();
        }

        private void Update()
        {
            // The null-conditional calls let Update keep running after ResetThis has cleared both
            // paths.
            _movingPath?.DoUpdate(Time.deltaTime * _stoppingRate);
            _stoppingPath?.DoUpdate(Time.deltaTime);
        }

        public void SetProgress(float globalProgress)
        {
            _globalProgress = globalProgress;
        }

        public void Run()
        {
            Move();
        }

        public void Stop()
        {
            _stoppingPath = CPath.Create();

            EasingPath.EasingLinear(_stoppingPath, _stoppingDuration, 1f, 0f,
                new CPathEasingAction(t => { _stoppingRate = t; }));
        }

        public void ResetThis()
        {
            _movingPath = null;
            _stoppingPath = null;
            // Restoring the rate makes the next Run move at full speed even if an earlier stop had
            // eased it to zero.
            _stoppingRate = 1f;

            _rectTransform.anchoredPosition = _defaultPosition;
            transform.localScale = _defaultScale;
        }

        private void Move()
        {
            _movingPath = CPath.Create();

            var easingFunc = EasingTools.GetEasingFunc(_easingType);
            // Once the easing reaches its end, the path invokes the event named by _callbackName.
            // A null name is passed as an empty string.
            easingFunc(_movingPath, _duration, 0, 1,
                    new CPathEasingAction(t =>
                    {
                        float x = Mathf.Lerp(_defaultPosition.x, _targetPoint.anchoredPosition.x, t);
                        // LerpUnclamped lets curve values outside 0..1 carry the element above or
                        // below the target height.
                        float y = Mathf.LerpUnclamped(_defaultPosition.y, _targetPoint.anchoredPosition.y,
                            _animationCurve.Evaluate(t));
                        _rectTransform.anchoredPosition = new Vector2(x, y);
                        // Example: with a default scale of 1 and an offset of 0.5, t = 0.5 gives a
                        // scale of 0.75.
                        transform.localScale =
                            Vector2.Lerp(_defaultScale, _defaultScale * _targetScaleOffset, t);
                    })).
                Action(() => { org.ElvoMex.Core.Settings.Model.EventManager.Invoke(_callbackName ?? ""); });
        }
    }
}
