/*
 * Each AutoBind records an undo for its handler before binding it, and UnbindAll runs and clears
 * those undos when the component is destroyed. The four overloads differ only in the handler's
 * signature and all pass through Keep.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// AutoBind binds a handler on the current model's EventManager until the component is
    /// destroyed. BindOnStart runs at Start.
    /// </summary>
    public class Binder : MonoBehaviourTool
    {
        private readonly List<Action> _unbinds = new();

        public Binder()
        {
            AddStart(BindOnStart);
            AddDestroy(UnbindAll);
        }

        protected virtual void BindOnStart()
        {
        }

        protected void AutoBind(string eventName, Action method) =>
            Keep(eventName, method).Bind(eventName, method);

        protected void AutoBind<T>(string eventName, DEventMethod<T> method) =>
            Keep(eventName, method).Bind(eventName, method);

        protected void AutoBind<T1, T2>(string eventName, Action<T1, T2> method) =>
            Keep(eventName, method).Bind(eventName, method);

        protected void AutoBind<T1, T2, T3>(string eventName, Action<T1, T2, T3> method) =>
            Keep(eventName, method).Bind(eventName, method);

        /// <summary>
        /// Captures the EventManager current at bind time, so the undo removes the handler from
        /// that same manager even if the model's manager changes later.
        /// </summary>
        private EventManager Keep(string eventName, Delegate method)
        {
            var events = Model.EventManager;
            _unbinds.Add(() => events.Remove(eventName, method));
            return events;
        }

        private void UnbindAll()
        {
            // Clearing afterwards makes a second call do nothing.
            _unbinds.ForEach(unbind => unbind());
            _unbinds.Clear();
        }
    }
}
