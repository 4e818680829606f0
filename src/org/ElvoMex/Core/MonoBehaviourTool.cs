/*
 * Each engine callback invokes a multicast delegate that subclasses extend through the Add
 * methods. Actions run in the order they were added, and a callback with none added does nothing.
 * Update runs the update actions, then the base class's update, then advances the timers by the
 * frame's delta time. A component that never gets Update calls therefore never fires its loops or
 * one-shots.
 */
using System;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// The framework's component: subclasses register their lifecycle actions, loops and one-shots
    /// from the constructor. Loops and one-shots count from creation, by frame time.
    /// </summary>
    public class MonoBehaviourTool : MonoBehaviourPath
    {
        private readonly TimerList _timers = new();
        /// <summary>
        /// Each delegate stays null until its first Add, which is why every callback uses ?.Invoke.
        /// </summary>
        private Action _awake, _start, _update, _destroy, _enable, _disable;

        protected DynamicModel Model => Settings.Model;

        protected void AddAwake(Action action) => _awake += action;

        protected void AddStart(Action action) => _start += action;

        protected void AddUpdate(Action action) => _update += action;

        protected void AddDestroy(Action action) => _destroy += action;

        protected void AddEnable(Action action) => _enable += action;

        protected void AddDisable(Action action) => _disable += action;

        /// <summary>
        /// Interval and delay are in seconds of frame time. With the default delay of 0, the first
        /// run waits only on TimerList's own rules.
        /// </summary>
        protected void AddLoop(Action action, float interval, float delay = 0) => _timers.AddLoop(action, interval, delay);

        protected void AddOne(Action action, float delay) => _timers.AddOne(action, delay);

        private void Awake() => _awake?.Invoke();

        private void Start() => _start?.Invoke();

        private void OnEnable() => _enable?.Invoke();

        private void OnDisable() => _disable?.Invoke();

        private void OnDestroy() => _destroy?.Invoke();

        protected override void Update()
        {
            _update?.Invoke();
            base.Update();
            _timers.DoUpdate(UnityEngine.Time.deltaTime, () => true);
        }
    }
}
