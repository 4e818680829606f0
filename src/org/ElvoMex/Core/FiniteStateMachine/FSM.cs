using System.Collections.Generic;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    /// <summary>
    /// Named states, one current. Events and updates go to the current state only.
    /// </summary>
    public class FSM
    {
        private readonly Dictionary<string, FSMState> _states = new();

        internal FSMState Current { get; private set; }

        /// <summary>
        /// A null or empty name registers the state under its StateName.
        /// </summary>
        public void Add(FSMState state, string name = null)
        {
            state._parent = this;
            _states[string.IsNullOrEmpty(name) ? state.StateName : name] = state;
        }

        public void Start(string stateName) => Change(stateName);

        /// <summary>
        /// Runs the current state's exit actions, then the new state's enter actions. Without force
        /// a change to the state already current does nothing.
        /// </summary>
        public void Change(string stateName, bool force = true)
        {
            var next = _states[stateName];
            if (!force && next == Current) return;
            Log.Debug($"State {Current?.StateName} -> {stateName}");
            Current?.Exit();
            Current = next;
            next.Enter();
        }

        public void DoUpdate(float deltaTime) => Current?.DoUpdate(deltaTime);

        public void Invoke(string eventName, params object[] args) => Current?.Events.Invoke(eventName, args);
    }
}
