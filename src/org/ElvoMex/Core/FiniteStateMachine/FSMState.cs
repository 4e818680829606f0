using System;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    /// <summary>
    /// A state registers its actions from its constructor. Loops and one-shots start again on each
    /// enter and run only while the state is current.
    /// </summary>
    public abstract class FSMState
    {
        private readonly TimerList _timers = new();
        private Action _enter;
        private Action _exit;

        internal FSM _parent;

        internal EventManager Events { get; } = new();

        /// <summary>
        /// The name the state is added under; the class name unless overridden.
        /// </summary>
        public virtual string StateName => GetType().Name;

        protected DynamicModel Model => Settings.Model;

        protected FSM Parent => _parent;

        protected void AddEnter(Action action) => _enter += action;

        protected void AddExit(Action action) => _exit += action;

        protected void AddLoop(Action action, float interval, float delay = 0) => _timers.AddLoop(action, interval, delay);

        protected void AddOne(Action action, float delay) => _timers.AddOne(action, delay);

        protected void Bind(string eventName, Action method) => Events.Bind(eventName, method);

        protected void Bind<T>(string eventName, DEventMethod<T> method) => Events.Bind(eventName, method);

        protected void Bind<T1, T2>(string eventName, Action<T1, T2> method) => Events.Bind(eventName, method);

        internal void Enter()
        {
            _timers.Reset();
            _enter?.Invoke();
        }

        internal void Exit() => _exit?.Invoke();

        internal void DoUpdate(float deltaTime) => _timers.DoUpdate(deltaTime, () => _parent.Current == this);
    }
}
