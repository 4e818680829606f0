/*
 * Moves the rocket and the trajectory fill through a round. Bet resets them, and play drives a
 * normalized direction from the SpeedX/SpeedY curves and then, once both reach about 1, from the
 * ping-pong curves. Lose flies the rocket out along its own up axis. The direction sets the fill's
 * anchorMax and the rocket's heading, and during the first phase it is also published as
 * "BackgroundDirection". First-phase progress also sets the fire particles' speed and lifetime.
 */
using RocketGame.UI.State;
using SolreTec.Common.Enums;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Extensions;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketGame.Trajectory {

    public class RocketTrajectory : ARocketStateBehaviour {
        [HeaderAttribute("Lose")]
        [SerializeField] private float _speedFlyOut = 6000;

        [SerializeField] protected RectTransform m_FillTrajectory;
        [SerializeField] protected RectTransform m_Rocket;
        [SerializeField] protected RectTransform m_DropPoint;
        [SerializeField] protected AnimationCurve SpeedX;
        [SerializeField] protected AnimationCurve SpeedY;
        [SerializeField] protected AnimationCurve PingPongX;
        [SerializeField] protected AnimationCurve PingPongY;
        [SerializeField] protected ParticleSystem[] m_Fires;
        [SerializeField] [Range(0, 1)] private float m_Ratio;
        [SerializeField] private float _rocketOffsetAngle;
        [SerializeField] private AxAnim _trajectoryLoseAnim;
        ParticleSystem.ShapeModule _frictionShape;
        ParticleSystem.MainModule _frictionMain;
        ParticleSystem.MainModule[] _fireModules;

        float _time;
        bool _isPingPongStart;
        Vector2 _normalizedDirection;
        private float _speed;
        private bool _isRun;
        private Vector3 _rocketStartPos;

        public RocketTrajectory() : base() {
            AddAwake(Init);
            AddStart(StartThis);
            AddUpdate(Animate);
        }

        private void Init() {

        }

        /// <summary>
        /// The starting local position is saved so each bet and play can put the rocket back after
        /// a fly-out.
        /// </summary>
        private void StartThis() {
            _rocketStartPos = m_Rocket.localPosition;
        }

        /// <summary>
        /// Cancels any running fly-out and clamps the direction to its minimum (0, 0.24).
        /// </summary>
        protected override void SetBetStatus() {
            Path = null;
            _trajectoryLoseAnim.ResetThis();
            RocketSetStartPos();
            _isRun = false;
            _isPingPongStart = false;
            SetNormalizedDirection(Vector2.zero);
        }

        /// <summary>
        /// _time becomes the time origin for the SpeedX/SpeedY curves.
        /// </summary>
        protected override void SetPlayStatus() {
            Path = null;
            _trajectoryLoseAnim.ResetThis();
            RocketSetStartPos();
            _time = Time.time;
            _isRun = true;
            _normalizedDirection = Vector2.zero;
            _speed = 0;
            Model.EventManager.Invoke("OnSoundManagerPlay", "rocket_start");
            Model.EventManager.Invoke("OnSoundManagerLoop", "rocket_active");
        }

        protected override void SetLoseStatus() {
            RocketFlyOut();
            _trajectoryLoseAnim.Play();
            _isRun = false;
            _isPingPongStart = false;
        }

        /// <summary>
        /// Runs every frame, but only during play; the drop point follows the rocket.
        /// </summary>
        private void Animate() {
            if (!_isRun)
                return;
            m_DropPoint.position = m_Rocket.position;

            if (!_isPingPongStart) {
                _normalizedDirection.x = SpeedX.Evaluate(Time.time - _time);
                _normalizedDirection.y = SpeedY.Evaluate(Time.time - _time);

                // Speed is 0.25 at direction (0, 0) and 7.75 at (1, 1).
                SetSpeed(0.25f +(_normalizedDirection.x + _normalizedDirection.y) * 3.75f);
                
                // Resetting _time starts the ping-pong curves from time 0; from then on, speed
                // stays at its last value.
                if (_normalizedDirection.y >= 0.999f && _normalizedDirection.x >= 0.999f) {
                    _isPingPongStart = true;
                    _time = Time.time;
                }

            } else if (_isPingPongStart) {
                _normalizedDirection.x = PingPongX.Evaluate(Time.time - _time);
                _normalizedDirection.y = PingPongY.Evaluate(Time.time - _time);
            }

            SetNormalizedDirection(_normalizedDirection);
        }

        private void RocketFlyOut() {
            Model.EventManager.Invoke("OnSoundManagerPlay", "rocket_end");
            Model.EventManager.Invoke("OnSoundManagerStop", "rocket_start");
            Model.EventManager.Invoke("OnSoundManagerStop", "rocket_active");

            // Runs for 2 s; the eased value is ignored and each step moves the rocket along its
            // current up axis by _speedFlyOut × deltaTime.
            Path = EasingPath.EasingLinear(CPath.Create(), 2, 0, 1, f => {
                m_Rocket.localPosition += m_Rocket.up * (_speedFlyOut * Time.deltaTime);
            });
        }

        private void RocketSetStartPos() {
            m_Rocket.localPosition = _rocketStartPos;
        }

        /// <summary>
        /// Clamps x to 0–1.1 and y to 0.24–1.2. The heading subtracts 0.24 from y first, so (1,
        /// 1.24) points at 45° before _rocketOffsetAngle is added to its y.
        /// </summary>
        private void SetNormalizedDirection(Vector2 value) {
            value.x = Mathf.Clamp(value.x, 0, 1.1f);
            value.y = Mathf.Clamp(value.y, 0.24f, 1.2f);
            _normalizedDirection = value;
            m_FillTrajectory.anchorMax = _normalizedDirection;

            Vector2 v = (_normalizedDirection + Vector2.down * 0.24f).normalized;
            v.y += _rocketOffsetAngle;
            m_Rocket.up = v;

            if (!_isPingPongStart) {
                Model.Set("BackgroundDirection", _normalizedDirection);
            }
        }

        /// <summary>
        /// The MainModule wrappers are fetched once and reused; writes through them reach the
        /// particle systems. Simulation speed is clamped to 0.5–2, and lifetime to speed / 5
        /// clamped to the same range, so a speed of 7.75 gives 2 and 1.55.
        /// </summary>
        private void SetSpeed(float value) {
            _speed = value;
            if (_fireModules == null) {
                _fireModules = new ParticleSystem.MainModule[m_Fires.Length];
                for (int i = 0; i < m_Fires.Length; i++) {
                    _fireModules[i] = m_Fires[i].main;
                    _fireModules[i].startLifetimeMultiplier = _speed;
                }
            }

            for (int i = 0; i < _fireModules.Length; i++) {
               _fireModules[i].simulationSpeed = Mathf.Clamp(_speed, 0.5f, 2);
               _fireModules[i].startLifetimeMultiplier = Mathf.Clamp(_speed / 5, 0.5f, 2);
            }
        }
    }
}
