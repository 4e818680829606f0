/*
 * Shows a looping column of multiplier labels that scroll down during a round, with each label
 * coloured and scaled by how close it is to the target rocket. Play resets the labels and seeds
 * one of them with 1.00x through a shared one-slot KfLineDataHolder. While speed is positive, each
 * frame moves every label forward, and a label that wraps past a whole rate takes the holder's
 * next value. The holder is refilled with a time-based multiplier only when its request count
 * reaches _nextStepsSpawn, and only while Play state updates are recent. Time runs on a local
 * millisecond clock that advances 50 per 0.05 s tick and is resynced by each incoming state.
 */
using System;
using System.Collections.Generic;
using RocketGame.UI.State;
using SolreTec;
using SolreTec.Common.Enums;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using TMPro;
using UnityEngine;

namespace RocketGame.KfLine {

    public class KfLineController : ARocketStateBehaviour {

        [SerializeField] private KfLineItem _proto;
        [SerializeField] private RectTransform _container;
        [SerializeField] private RectTransform _targetRocket;
        /// <summary>
        /// Height of one label in container units, used with the container height to work out the
        /// gap between labels.
        /// </summary>
        [SerializeField] private float _sizeItemY = 50;
        [SerializeField] private float _speedForce = 1;
        [SerializeField] private int _count = 8;
        /// <summary>
        /// Milliseconds; if the last Play state is older than this on the local clock, no new value
        /// is published.
        /// </summary>
        [SerializeField] private long _timeFromLastStateMax = 300;

        [SerializeField] private Gradient _colorItemsLifetime;
        [SerializeField] private float _maxItemDistance = 5;
        [SerializeField] private AnimationCurve _scaleCurve;
        [SerializeField] private Gradient _extraAlphaGradient;
        [SerializeField] private float _scaleRate = 1;

        [SerializeField] private float _timeAcceleration = 1;
        [SerializeField] private AnimationCurve _accelCurve;
        /// <summary>
        /// Number of label wraps between published values; Play also uses it as the index offset of
        /// a second seeded label.
        /// </summary>
        [SerializeField] private int _startSteps = 7;

        private KfLineDataHolder _dataHolder;
        private List<KfLineItem> _items = new List<KfLineItem>();
        private float _currentRate;
        private float _speedRate;
        private float _nextValueTime;
        private long _lastStateUpdateTime;
        private float _currentAlphaRate;
        private CPath _pathAccel;
        private int _nextStepsSpawn;
        /// <summary>
        /// Coefficient of the quadratic growth used in CalcKf.
        /// </summary>
        private float _multiAccel = 0.05f;
        private long _startTime;
        /// <summary>
        /// Local clock in milliseconds: set from each state, then advanced by 50 on every 0.05 s
        /// loop tick between states.
        /// </summary>
        private long _currentTime;
        private float _timeOffsetRealRate;
        /// <summary>
        /// World y of the container's bottom (x) and top (y); GetWorldCorners lists bottom-left
        /// first and top-left second.
        /// </summary>
        private Vector2 _rangePosContainer;

        /// <summary>
        /// The 0.05 s loop interval matches the 50 ms that UpdateCurrentTime adds, so the local
        /// clock roughly follows real time between states.
        /// </summary>
        public KfLineController() : base() {
            AddAwake(AwakeThis);
            AddStart(Init);
            AddUpdate(UpdateThis);
            AddLoop(UpdateCurrentTime, .05f);
        }

        /// <summary>
        /// Labels are created here in Awake so that Init, which runs at Start, already sees all
        /// _count of them.
        /// </summary>
        private void AwakeThis() {
            _items = new List<KfLineItem>();
            for (int i = 0; i < _count; i++)
                _items.Add(Instantiate(_proto, _container, false));
        }

        public void Init() {
            _dataHolder = new KfLineDataHolder();
            Vector3[] corners = new Vector3[4];
            _container.GetWorldCorners(corners);
            _rangePosContainer = new Vector2(corners[0].y, corners[1].y);
            // Gap between labels, floored at 0: a 500-high container with eight 50-high labels
            // gives (500 - 400) / 7 ≈ 14.3; the column height is then 400 + 100 = 500, times the
            // prototype's y scale.
            float freeSpaceItem = Mathf.Max(0, (_container.rect.size.y - _sizeItemY * _items.Count) / (_items.Count - 1));
            float heighItemsSum = (_sizeItemY * _items.Count + freeSpaceItem * (_items.Count - 1)) * _proto.transform.localScale.y;
            // Range runs from +half to -half, so a label sits at the top at rate 0 and moves down
            // as its rate grows.
            Vector2 moveRange = new Vector2(heighItemsSum * 0.5f, -heighItemsSum * 0.5f);
            for (int i = 0; i < _items.Count; i++) {
                _items[i].name = $"KfProgressItem_{i}";
                // Offsets of (i + 0.5) / Count spread the labels evenly around the loop: with 8
                // labels they are 0.0625, 0.1875, …, 0.9375.
                _items[i].Init(i, moveRange, (i + 0.5f) / _items.Count, _dataHolder);
            }
            SetPos(_currentRate);
        }

        private void SetPos(float rate) {
            _currentRate = rate;
            foreach (KfLineItem item in _items)
                item.MoveTo(rate);
        }

        private void UpdateCurrentTime() {
            _currentTime += 50;
        }

        /// <summary>
        /// Moves the column and restyles the labels while speed is positive, then decides whether
        /// the holder gets a new value.
        /// </summary>
        private void UpdateThis() {
            if (_speedRate > 0) {
                SetPos(_currentRate + _speedRate * _speedForce * Time.deltaTime);
                SetPosSelected(_targetRocket.position.y);
            }

            // _startTime is positive only after Play and set to -1 by Stop, so no refills happen
            // outside a round.
            if (_startTime > 0 && _dataHolder.RequestCount >= _nextStepsSpawn) {
                // Stale state: the step is raised by only one so the check runs again after the
                // next label read, leaving the slot empty, which labels show as "-".
                if (_currentTime - _lastStateUpdateTime > _timeFromLastStateMax) {
                    _nextStepsSpawn++;
                    return;
                }

                _nextStepsSpawn += _startSteps;
                _dataHolder.SetData(CalcKf(_currentTime));
            }
        }

        /// <summary>
        /// Fades the labels in over 0.3 s, then seeds them from last to first; each GetData empties
        /// the slot, so only the labels at the seeded indices get a value. With 8 labels and
        /// _startSteps 7, itemStart is 4, index 4 - 7 = -3 never matches, and only label 4 shows
        /// 1.00x.
        /// </summary>
        private void Play() {
            Path = EasingPath.EasingLinear(CPath.Create(), 0.3f, _currentAlphaRate, 1, f => _currentAlphaRate = f);

            // A value of -1 also zeroes RequestCount, so the eight reads below leave the count at
            // 8.
            _dataHolder.SetData(-1);
            _startTime = StateCurrent.StartTime;
            _currentTime = StateCurrent.CurrentTime;
            _currentRate = 0;
            _speedRate = 1f;
            int itemStart = _items.Count / 2;
            for (int i = _items.Count - 1; i >= 0; i--) {
                KfLineItem item = _items[i];
                item.ResetItem(0);
                if (i == itemStart) {
                    _dataHolder.SetData(100);
                }

                if (i == itemStart - _startSteps) {
                    _dataHolder.SetData(CalcKf(_currentTime));
                }

                item.SetData(_dataHolder.GetData());
            }

            // With 8 labels and _startSteps 7 the next refill waits until RequestCount reaches 4 +
            // 14 = 18.
            _nextStepsSpawn = itemStart + _startSteps * 2;

            _pathAccel?.Clear();
            _pathAccel = CreateNewPath(false);
            // Speed ramps from the acceleration curve's value at 0 to its value at 1 over
            // _timeAcceleration seconds, on a separate path so the alpha fade on Path keeps
            // running.
            EasingPath.EasingLinear(_pathAccel, _timeAcceleration, 0, 1, f => {
                _speedRate = _accelCurve.Evaluate(f);
            });
        }

        /// <summary>
        /// Replaces any running acceleration with a 0.5 s ease-out from the current speed to 0, and
        /// stops refills by setting _startTime to -1.
        /// </summary>
        private void Stop() {
            _pathAccel?.Clear();
            _pathAccel = CreateNewPath(false);
            EasingPath.EasingCircEaseOut(_pathAccel, .5f, _speedRate, 0, f => {
                _speedRate = f;
            });

            _startTime = -1;
            _speedRate = 0;
        }

        /// <summary>
        /// Adds to the elapsed round time the seconds a new label needs to reach the rocket: its
        /// fraction of the container height measured from the top, divided by the scroll speed. The
        /// result is 100 + 2.5·t² at the default coefficient, so t = 10 s gives 350, shown as
        /// 3.50x.
        /// </summary>
        private int CalcKf(long time) {
            float timeOffsetRate = Mathf.InverseLerp(_rangePosContainer.y, _rangePosContainer.x, _targetRocket.position.y) / (_speedRate * _speedForce);
            double timeRate = ((time - _startTime) / 1000d) + timeOffsetRate;
            return (int) (100 + (_multiAccel * timeRate * timeRate * 100 / 2));
        }

        /// <summary>
        /// Closeness is 1 at the anchor height and 0 at _maxItemDistance or beyond: with 5, a label
        /// 2.5 away gets 0.5. Alpha is the lower of the lifetime colour's alpha and the extra
        /// gradient's alpha at the label's loop position. Multiplying by _currentAlphaRate then
        /// scales all four channels for the fade.
        /// </summary>
        public void SetPosSelected(float posAnchorY) {
            foreach (KfLineItem item in _items) {
                float rate = Mathf.Clamp01(Mathf.InverseLerp(_maxItemDistance, 0, Math.Abs(item.RectTransformThis.position.y - posAnchorY)));

                Color color = _colorItemsLifetime.Evaluate(rate);
                 Color extraAlphaColor = _extraAlphaGradient.Evaluate(item.CurrentRate % 1);
                 item.SetColor(color.SetA(Mathf.Min(color.a, extraAlphaColor.a)) * _currentAlphaRate);
                item.SetScale(_scaleCurve.Evaluate(rate) * _scaleRate);
            }
        }

        /// <summary>
        /// Only Play states refresh _lastStateUpdateTime, which the staleness check in UpdateThis
        /// relies on.
        /// </summary>
        protected override void ApplyState(PPilotState state) {
            base.ApplyState(state);
            _currentTime = state.CurrentTime;
            if (state.GameState == PEventGameState.Play) 
                _lastStateUpdateTime = _currentTime;
        }

        /// <summary>
        /// A zero alpha rate makes every label fully transparent until Play fades it back in.
        /// </summary>
        protected override void SetBetStatus() {
            _nextStepsSpawn = 0;
            _currentAlphaRate = 0;
            SetPosSelected(_targetRocket.position.y);
        }

        protected override void SetPlayStatus() {
            _container.gameObject.SetActive(true);
            Play();
        }

        protected override void SetLoseStatus() {
             Stop();
        }
    }

    /// <summary>
    /// Holds one value for one label at a time: SetData stores it, and GetData hands it out and
    /// leaves -1 behind. RequestCount counts every read, including empty ones, and any value of
    /// zero or less resets the count; a positive value still waiting when SetData is called is
    /// logged.
    /// </summary>
    public class KfLineDataHolder {
        private int _holdValue;
        public int LastValue { get; private set; }
        public int RequestCount { get; private set; }

        public void SetData(int data) {
            if (_holdValue > 0) {
                Log.Debug("KfLine hold > 0 = " + data);
            }

            _holdValue = data;
            LastValue = _holdValue;
            if (data <= 0)
                RequestCount = 0;
        }

        public int GetData() {
            RequestCount += 1;
            int val = _holdValue;
            _holdValue = -1;
            return val;
        }
    }
}
