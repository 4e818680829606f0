/*
 * Animates the main background during a round. While running, a rate grows by one per second up to
 * m_MaxMultiplier. Each change passes a 0..1 progress to the child IObjectProgress objects, sets
 * cloud alpha and fog scrolling through a speed curve, and recolors the body and fog through
 * gradients via Multiplier. State hooks from the base class drive it: bet resets the children and
 * visuals, play resumes and may jump ahead to the server's elapsed time, and lose stops the
 * children and eases the rate back to zero along a path. _isRun gates the speed and color updates,
 * so rate changes made while stopped reach the children but leave the materials as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims;
using RocketGame.UI.State;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace RocketGame.Bg
{
    public class RocketBackground : ARocketStateBehaviour
    {
        /// <summary>
        /// The rate at which child progress reaches 1 and Animate stops growing. It also divides
        /// Multiplier to get the gradient position.
        /// </summary>
        [SerializeField] protected float m_MaxMultiplier = 32f;

        [SerializeField] public Vector2[] _directions;

        [SerializeField] public Vector2 _directionOffsetFog;

        [SerializeField] private float _maxStarsMoveSpeed;

        [SerializeField, Range(0f, 5f)] private float _starsOffsetMoveSpeed;

        [SerializeField] protected AnimationCurve m_SpeedCurve;

        [SerializeField] protected AnimationCurve m_MultipleCurve;

        [SerializeField] protected Gradient m_Gradient;

        [SerializeField] protected Gradient m_GradientLight;

        [SerializeField] protected Gradient m_FogGradient;

        [SerializeField] protected Image m_Body;

        [SerializeField] protected Image m_CloudTop;

        [SerializeField] protected Image m_CloudBottom;

        [SerializeField] protected Image m_Fog;

        [SerializeField] protected Image _test;

        [Header("Lose")] [SerializeField] private float timeStop;

        [SerializeField] private EEasingType easingStop;

        private bool _isRun;

        private float _multiplierRatio;

        private float _rate;

        private float _speed;

        private Vector2 _textureOffset;

        protected float _multiplier;

        public Vector2 Direction { get; set; }

        /// <summary>
        /// Setting it also recolors through SetMultiplierRatio. For example, 16 with the default
        /// maximum of 32 gives gradient position 0.5.
        /// </summary>
        public float Multiplier
        {
            get => _multiplier;
            set
            {
                _multiplier = value;
                SetMultiplierRatio(_multiplier / m_MaxMultiplier);
            }
        }

        private List<IObjectProgress> _speedObjects;

        public RocketBackground()
        {
            AddAwake(Init);
            AddUpdate(Animate);
            AddDestroy(CustomOnDestroy);
        }

        protected void Init()
        {
            // Starting stopped leaves _isRun false, so the SetSpeed call below changes nothing.
            Stop();
            SetSpeed(0f);
            // Collected once here, so children added later are not driven.
            _speedObjects = GetComponentsInChildren<IObjectProgress>().ToList();
        }

        private void Animate()
        {
            // Example: with the default maximum of 32, the rate climbs for 32 seconds of running
            // and then holds.
            if (!_isRun || _rate >= m_MaxMultiplier)
                return;

            SetRate(_rate + Time.deltaTime);
        }

        protected override void SetBetStatus()
        {
            _speedObjects.ForEach(obj =>
            {
                obj.Stop();
                obj.ResetThis();
            });

            // Assigned directly because SetSpeed would ignore the call when not running.
            _speed = 0;

            m_Fog.material.mainTextureOffset = new Vector2(0.32f, 0f);
            m_Fog.material.SetColor("_Main_Color", m_FogGradient.Evaluate(0));

            m_CloudTop.material.SetFloat("_Alpha", 0f);

            m_CloudBottom.material.SetFloat("_Alpha", 0f);

            Stop();
        }

        protected override void SetPlayStatus()
        {
            if (StateCurrent.GameState == PEventGameState.Play)
            {
                // Times are in milliseconds. The server's elapsed seconds replace the local rate
                // only when they are above 2 and ahead of it, so a late joiner jumps forward and
                // the local clock is never pulled back.
                double seconds = (StateCurrent.CurrentTime - StateCurrent.StartTime) / 1000.0;
                if (seconds > 2 && seconds > _rate)
                {
                    SetRate((float)seconds);
                }
            }

            Run();
        }

        protected override void SetLoseStatus()
        {
            _speedObjects.ForEach(obj => { obj.Stop(); });
            Stop();
        }

        private void Run()
        {
            // Clearing Path drops any stop easing still running, so it cannot pull the rate down
            // after Run.
            Path = null;

            _speedObjects.ForEach(obj => { obj.Run(); });

            _isRun = true;
        }

        private void Stop()
        {
            // Captured so the ease runs over timeStop seconds from the rate at the moment Stop was
            // called down to zero.
            var rateCurrent = _rate;

            _isRun = false;

            Path = CPath.Create();

            var easingFunc = EasingTools.GetEasingFunc(easingStop);
            easingFunc(Path, timeStop, 0, 1,
                new CPathEasingAction(f => { SetRate(Mathf.Lerp(rateCurrent, 0f, f)); }));
        }

        private void SetRate(float rate)
        {
            _rate = rate;
            // Children receive the rate as a fraction of the maximum, clamped to 0..1.
            _speedObjects.ForEach(obj => { obj.SetProgress(Mathf.Clamp01(rate / m_MaxMultiplier)); });
            SetSpeed(m_SpeedCurve.Evaluate(_rate));

            Multiplier = m_MultipleCurve.Evaluate(_rate);
        }

        private void SetSpeed(float value)
        {
            if (!_isRun)
                return;

            _speed = value;

            // Example: a speed of 0.4 gives alpha 0.6, and any speed of 2/3 or more is fully
            // opaque.
            m_CloudTop.material.SetFloat("_Alpha", Mathf.Clamp(1.5f * _speed, 0, 1));

            m_CloudBottom.material.SetFloat("_Alpha", Mathf.Clamp(1.5f * _speed, 0, 1));

            // The offset builds up on every call, scaled by the frame time, so the fog keeps
            // scrolling while the rate changes.
            m_Fog.material.mainTextureOffset += _speed * _directionOffsetFog * Time.deltaTime;
        }

        private void SetMultiplierRatio(float value)
        {
            if (!_isRun)
                return;

            _multiplierRatio = value;
            m_Body.material.SetColor("_GradTopLeftCol", m_Gradient.Evaluate(_multiplierRatio));
            m_Body.material.SetColor("_GradTopRightCol", m_Gradient.Evaluate(_multiplierRatio));
            // The bottom-left corner uses the light gradient brightened by an eighth of white. The
            // light gradient value is also published to the model as BackgroundColor.
            m_Body.material.SetColor("_GradBotLeftCol", m_GradientLight.Evaluate(_multiplierRatio) + Color.white / 8);
            m_Body.material.SetColor("_GradBotRightCol", m_Gradient.Evaluate(_multiplierRatio));
            m_Fog.material.SetColor("_Main_Color", m_FogGradient.Evaluate(_multiplierRatio));
            Model.Set("BackgroundColor", m_GradientLight.Evaluate(_multiplierRatio));
            
            m_Fog.material.SetColor("_Main_Color", m_FogGradient.Evaluate(_multiplierRatio));
        }

        private void CustomOnDestroy()
        {
            // Destruction runs the bet reset, which stops and resets every child.
            SetBetStatus();
        }
    }
}
