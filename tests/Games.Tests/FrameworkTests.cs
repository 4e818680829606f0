/*
 * Unit tests that run without the scene loop and cover three framework pieces. They check
 * SimpleModel's change events, the FSM's state switching, timers and event routing to the current
 * state, and CPath's timed chain of waits, actions and easings.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using Xunit;

namespace Games.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ModelRaisesChangesOnlyOnRealChangeAndRefreshAlways()
        {
            var model = new SimpleModel();
            var seen = new List<long>();
            var calls = 0;
            model.EventManager.Bind<long>("OnBalanceChanged", v => seen.Add(v));
            model.EventManager.Bind("OnBalanceChanged", () => calls++);

            model.Set("Balance", 5);
            model.Set("Balance", 5);
            model.SilentSet("Balance", 7);
            model.Refresh("Balance");
            model.Set("Balance", 9L);

            // Trace: Set 5 raises 5, and setting 5 again raises nothing. SilentSet stores 7
            // without an event, and Refresh then raises the stored 7. Set 9L raises 9. So the
            // typed binding and the untyped binding each fire three times.
            Assert.Equal(new List<long> { 5, 7, 9 }, seen);
            Assert.Equal(3, calls);
            Assert.Equal(9, model.GetInt("Balance"));
            // A missing key returns the default that was passed in, and reading it does not add
            // the key.
            Assert.Equal(3L, model.GetLong("Missing", 3));
            Assert.False(model.ContainsKey("Missing"));
        }

        /// <summary>
        /// A state that logs every enter, exit, timer and OnSay call, so the tests can compare the
        /// order of events.
        /// </summary>
        private class Counting : FSMState
        {
            public readonly List<string> Log = new();
            private readonly string _name;
            public override string StateName => _name;

            public Counting(string name, float loop = 0, float one = 0)
            {
                _name = name;
                AddEnter(() => Log.Add("enter"));
                AddExit(() => Log.Add("exit"));
                if (loop > 0) AddLoop(() => Log.Add("loop"), loop);
                if (one > 0) AddOne(() => Log.Add("one"), one);
                Bind<string>("OnSay", s => Log.Add("say " + s));
            }
        }

        [Fact]
        public void FsmRunsExitThenEnterDrivesTimersAndRoutesEventsToTheCurrentState()
        {
            var fsm = new FSM();
            var a = new Counting("A", loop: 1, one: 1.5f);
            var b = new Counting("B");
            fsm.Add(a);
            fsm.Add(b);

            fsm.Start("A");
            // Five steps of 0.5 reach 2.5 s. The 1 s loop fires at 1.0 and 2.0, and the 1.5 s
            // one-shot fires once between them, which gives enter, loop, one, loop.
            for (var i = 0; i < 5; i++) fsm.DoUpdate(0.5f);
            fsm.Invoke("OnSay", "hi", 42);
            fsm.Change("B");
            fsm.Invoke("OnSay", "there");
            // Changing to the current state with false logs nothing: B is neither exited nor
            // entered again.
            fsm.Change("B", false);
            fsm.Change("A");
            // After A is entered again, 1.2 s is enough for one loop entry and adds no one-shot
            // entry.
            fsm.DoUpdate(1.2f);

            Assert.Equal(new[] { "enter", "loop", "one", "loop", "say hi", "exit", "enter", "loop" }, a.Log);
            Assert.Equal(new[] { "enter", "say there", "exit" }, b.Log);
        }

        [Fact]
        public void PathWaitsRunsActionsInOrderAndEasingsEndAtTheirTarget()
        {
            var log = new List<string>();
            var values = new List<float>();
            var path = CPath.Create().Wait(1).Action(() => log.Add("a")).EasingCubicEaseIn(2, 10, 20, values.Add).Action(() => log.Add("b"));

            // The first 0.9 s stays inside the 1 s wait. Adding 0.2 s crosses it and runs "a". The
            // easing needs 2 s more, so a step of 5 finishes it and runs "b".
            path.DoUpdate(0.9f);
            Assert.Empty(log);
            path.DoUpdate(0.2f);
            Assert.Equal(new[] { "a" }, log);
            path.DoUpdate(5);

            Assert.Equal(new[] { "a", "b" }, log);
            // The last eased value lands exactly on the target 20, even though the final step
            // overshoots the easing's duration.
            Assert.Equal(20f, values[^1]);
            Assert.All(values, v => Assert.InRange(v, 10f, 20f));
            Assert.False(path.IsPlaying);
        }
    }
}
