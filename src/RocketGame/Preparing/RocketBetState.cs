/*
 * Runs the rocket's bet-phase launch. On bet status it puts the rocket at the bottom with its
 * start fire playing and schedules a fly-up that ends when the bet period ends. It also tells the
 * screen animation how much time is left and loops the idle sound. Play and lose statuses stop it,
 * which hides the container, cancels the path and stops both sound and fire. Subclasses change the
 * motion by overriding Run, SetPos and SetStartState.
 */
using System;
using BuildingSkin;
using RocketGame.UI.State;
using SolreTec.Common.Enums;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Extensions;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace RocketGame.Preparing {

    public class RocketBetState : ARocketStateBehaviour, IDisposable {

        [SerializeField] protected float timeFlyOutStart = 1;
        [SerializeField] protected float timeFlyOutDuration = 1;
        [SerializeField] protected ParticleSystem startFire;
        [SerializeField] protected RectTransform rocket;
        [SerializeField] protected GameObject container;
        
        [SerializeField] [Space(5)] protected GameObject _iSkinBuilderContainer;
        [SerializeField] protected GameObject _iSkinBuilderPrefabPrefab;
        protected ISkinBuilder _iSkinBuilder;

        /// <summary>
        /// Returns the stored builder when one is set, otherwise looks up ISkinBuilder on the
        /// container object on every access.
        /// </summary>
        public ISkinBuilder SkinBuilder => _iSkinBuilder ?? _iSkinBuilderContainer.GetComponent<ISkinBuilder>();
        public GameObject SkinBuilderPrefab => _iSkinBuilderPrefabPrefab;

        protected Vector3 _localPositionStartFire = Vector3.zero;

        public RocketBetState() : base() {
            AddStart(StartThis);
        }

        /// <summary>
        /// The fire's local offset is saved because Run moves the fire onto this transform;
        /// PlayStartFire puts that offset back. Stop makes the state start out hidden.
        /// </summary>
        protected virtual void StartThis() {
            if (startFire != null)
                _localPositionStartFire = startFire.transform.localPosition;

            Stop();
        }

        protected override void SetBetStatus() {
            SetStartState();
            // State times are milliseconds: 5000 ms remaining gives 5 s.
            float timeToPlay = (StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000f;
            Run(timeToPlay);
            Model.EventManager.Invoke("DoChangeScreenAnimation", timeToPlay);
            Model.EventManager.Invoke("OnSoundManagerLoop", "rocket_idle");
        }

        protected override void SetPlayStatus() {
            Stop();
        }

        protected override void SetLoseStatus() {
            Stop();
        }

        /// <summary>
        /// With 5 s left and timeFlyOutStart 1, it waits 4 s and then flies for timeFlyOutDuration.
        /// The fire is moved off the rocket, keeping its world position, and stopped, so the launch
        /// effect stays behind as the rocket leaves.
        /// </summary>
        protected virtual void Run(float timeToPlay) {
            Path = EasingPath.EasingCircEaseIn(CPath.Create().Wait(Mathf.Max(0, timeToPlay - timeFlyOutStart)).Action(() => {
                if (startFire != null) {
                    startFire.transform.SetParent(transform, true);
                    startFire.Stop();
                }
            }), timeFlyOutDuration, 0, 1, SetPos).Action(() => {
                container.SetActive(false);
            });
        }

        protected virtual void SetStartState() {
            SetPos(0);
            container.SetActive(true);
            PlayStartFire();
        }

        /// <summary>
        /// Clearing Path cancels any pending wait or fly-out, so the later container hide never
        /// runs.
        /// </summary>
        protected virtual void Stop() {
            Path = null;
            Model.EventManager.Invoke("OnSoundManagerStop", "rocket_idle");
            container.SetActive(false);
            if (startFire!=null)
                startFire.Stop();
        }

        /// <summary>
        /// Anchors stay centred horizontally; value 0 is the bottom edge and 1 the top.
        /// </summary>
        protected virtual void SetPos(float value) {
            rocket.anchorMin = (Vector2.right * 0.5f) + (Vector2.up * value);
            rocket.anchorMax = (Vector2.right * 0.5f) + (Vector2.up * value);
        }

        /// <summary>
        /// Moves the fire back onto the rocket and restores the offset saved in StartThis, undoing
        /// the move made in Run.
        /// </summary>
        protected virtual void PlayStartFire() {
            if (startFire == null)
                return;

            startFire.transform.SetParent(rocket, true);
            
            startFire.transform.localPosition = _localPositionStartFire;
            startFire.Play();
        }

        public void Dispose() {
            Destroy(gameObject);
        }
    }
}
