using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Delayed and repeated calls driven by DoUpdate. A loop first fires delay + interval after
    /// Reset (a negative delay brings it forward, at once at the earliest), then every interval;
    /// a one-shot fires once, delay after Reset. Each fires at most once per update.
    /// </summary>
    internal class TimerList
    {
        private class Timer
        {
            public Action Action;
            public float First, Interval, Left;
            public bool Loop, Done;
        }

        private readonly List<Timer> _timers = new();

        public void AddLoop(Action action, float interval, float delay) =>
            Add(new Timer { Action = action, First = delay + interval, Interval = interval, Loop = true });

        public void AddOne(Action action, float delay) => Add(new Timer { Action = action, First = delay });

        public void Reset() => _timers.ForEach(t => (t.Left, t.Done) = (t.First, false));

        /// <summary>
        /// Stops early once alive turns false, for instance when a call has left the state.
        /// </summary>
        public void DoUpdate(float deltaTime, Func<bool> alive)
        {
            foreach (var timer in _timers)
            {
                if (!alive()) return;
                if (timer.Done || (timer.Left -= deltaTime) > 0) continue;
                timer.Done = !timer.Loop;
                timer.Left = timer.Left + timer.Interval > 0 ? timer.Left + timer.Interval : timer.Interval;
                timer.Action();
            }
        }

        private void Add(Timer timer)
        {
            timer.Left = timer.First;
            _timers.Add(timer);
        }
    }
}
