/*
 * Tests the Rocket game scene as a whole against the demo server. A round loads and follows the
 * server, and an RTP change restarts it. Seats bet, cancel, cash out, lose or hit insufficient
 * balance through button presses. The texts shown on screen follow the round. RocketScene sets up
 * every test with short server phases, a known crash point, captured stderr and four connected
 * button seats. It reads the main and seat FSM states by reflection, and Dispose puts the server's
 * timings and RTP back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Device;
using GameHost;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common.Internal.LocalServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace Games.Tests
{
    /// <summary>The game scene as the host builds it for the Rocket game, against the demo server with short phases.</summary>
    public abstract class RocketScene : EngineTest
    {
        /// <summary>
        /// Binding flags for every reflective read and write of server and FSM internals in these
        /// tests.
        /// </summary>
        internal const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The demo server lives in a static field of GameTcpClientLocal. Every helper that changes
        /// the round goes through this instance.
        /// </summary>
        protected static LocalGameServer Server => (LocalGameServer)typeof(GameTcpClientLocal).GetField("Server", Private)!.GetValue(null);
        /// <summary>
        /// Collects everything written to stderr during the test, so NoExceptions can search it.
        /// </summary>
        private readonly StringWriter _errors = new();
        /// <summary>
        /// Kept so Dispose can hand stderr back.
        /// </summary>
        private readonly TextWriter _stderr = Console.Error;

        /// <summary>
        /// Timings and the first crash point are set before the first scene loads, so the first
        /// round already uses them. Clearing Settings.Fsm makes Main read null until the scene
        /// builds its own FSM.
        /// </summary>
        protected RocketScene()
        {
            Settings.Fsm = null;
            (Server.BetTime, Server.WinTime) = (TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(1));
            Crash(300);
            Console.SetError(_errors);
            Scenes.Demo = true;
            ButtonPanel.Connect(1, 2, 3, 4);
            SceneManager.LoadScene(Scenes.First);
        }

        public override void Dispose()
        {
            Console.SetError(_stderr);
            Scenes.Demo = false;
            (Server.BetTime, Server.WinTime) = (TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(3));
            // Undoes an RTP change made by a test, which would otherwise restart the round for the
            // next one.
            Server.SetFlag("RTP", "96");
            base.Dispose();
        }

        /// <summary>
        /// Current is non-public. The result is null when either the FSM or its current state is
        /// null.
        /// </summary>
        protected static string StateOf(FSM fsm) =>
            fsm == null ? null : ((FSMState)typeof(FSM).GetProperty("Current", Private)!.GetValue(fsm))?.StateName;

        protected static string Main => StateOf(Settings.Fsm);
        /// <summary>
        /// Each seat's FSM is kept in the model under player_{seat}_fsm.
        /// </summary>
        protected static FSM SeatFsm(int seat) => Settings.Model.Get<FSM>($"player_{seat}_fsm");
        protected static string Seat(int seat) => StateOf(SeatFsm(seat));
        protected static PPilotState State => Settings.Model.Get<PPilotState>("State");
        protected static long Balance(int seat) => Settings.Model.GetLong($"P{seat}Balance");
        protected static PPilotBet Bet(int seat) => Settings.Model.Get<PPilotBet>($"P{seat}PilotBet");

        /// <summary>Waits for the start of the next bet phase, and sets where its flight crashes.</summary>
        protected static void NextRound(ulong crash)
        {
            // Waiting for Lose and then Ready means the crash point applies to the round just
            // opening bets, not to the flight still running.
            RunUntil(() => Main == "Lose");
            RunUntil(() => Main == "Ready");
            Crash(crash);
        }

        /// <summary>The crash point of the server's round (a flight above it crashes at once).</summary>
        private static void Crash(ulong value) => typeof(LocalGameServer).GetField("_crash", Private)!.SetValue(Server, value);

        /// <summary>
        /// Turns hundredths into two decimals with a point in any culture, for example 310 and "x"
        /// give "3.10x".
        /// </summary>
        protected static string Money(ulong value, string unit) => (value / 100.0).ToString("0.00", CultureInfo.InvariantCulture) + unit;

        /// <summary>The server's balance of the seat, for every device.</summary>
        protected static void SetBalance(int seat, ulong value)
        {
            // Every device entry holds a Balances array indexed by seat, so the seat's balance is
            // set on all of them.
            foreach (var device in ((IDictionary)typeof(LocalGameServer).GetField("_devices", Private)!.GetValue(Server)!).Values)
                ((ulong[])device.GetType().GetField("Balances")!.GetValue(device)!)[seat] = value;
        }

        /// <summary>A press once the seat's guard against repeats (300 ms) is over.</summary>
        protected static void Press(string line)
        {
            // 350 ms lies past the 300 ms repeat guard. The loop keeps running frames while it
            // waits.
            var at = DateTime.Now.AddMilliseconds(350);
            RunUntil(() => DateTime.Now > at);
            Assert.True(ButtonPanel.Input(line));
        }

        /// <summary>
        /// Any text containing "Exception" on the captured stderr fails the test.
        /// </summary>
        protected void NoExceptions() => Assert.DoesNotContain("Exception", _errors.ToString());
    }

    public class RocketTests : RocketScene
    {
        [Fact]
        public void RoundLoadsThenFollowsTheServerAndARestartReloadsTheScene()
        {
            // Records each change of the main state with the engine time it happened at.
            var states = new List<(string Name, float At)>();
            EngineLoop.Updated += () => { if (Main != states.LastOrDefault().Name) states.Add((Main, Time.time)); };
            // The crash is at 150, and then one more full round is waited out.
            NextRound(150);
            RunUntil(() => Main == "Lose");
            RunUntil(() => Main == "Ready");

            // The first state after Init is Ready, reached no sooner than 3 s later.
            Assert.Equal(new[] { "Init", "Ready" }, states.Take(2).Select(s => s.Name));
            Assert.True(states[1].At - states[0].At >= 3);
            Assert.Contains("Ready,Play,Lose,Ready", string.Join(",", states.Select(s => s.Name)));
            Assert.Equal(new[] { 100, 200, 500, 1000, 2000, 5000 }, Settings.Model.Get<int[]>("BetArray"));
            // The newest History entry is the last crash value, 150.
            RunUntil(() => Settings.Model.GetList<long>("History")?.FirstOrDefault() == 150);
            Assert.NotEmpty(Settings.Model.GetList<PPilotBot>("Bots"));

            var model = Settings.Model;
            // An RTP change restarts the game. A new model and the Init state show that the game
            // scene was loaded again.
            Server.SetFlag("RTP", "90");
            RunUntil(() => Settings.Model != model && Main == "Init");
            Assert.Equal(SolreTec.CommonUtils.SceneSelectGameLoad, SceneManager.GetActiveScene().name);
            NoExceptions();
        }

        [Fact]
        public void SeatStepsBetsCancelsCashesOutOrLosesAndABetPastTheBalanceErrs()
        {
            NextRound(200);
            long b1 = Balance(1), b2 = Balance(2), b3 = Balance(3);
            // "second" sets the bet to 200, "down" lowers it to 100, and "up" raises it back.
            // "first" then places 200.
            Press("1 second");
            Assert.Equal(200, Settings.Model.GetInt("P1Bet"));
            Press("1 down");
            Assert.Equal(100, Settings.Model.GetInt("P1Bet"));
            Press("1 up");
            Press("1 first");
            RunUntil(() => Seat(1) == "Bet" && Balance(1) == b1 - 200);
            Press("2 first");
            RunUntil(() => Seat(2) == "Bet" && Balance(2) == b2 - 100);
            // A second "first" press during bets cancels the bet and returns the stake.
            Press("2 first");
            RunUntil(() => Seat(2) == "Ready" && Balance(2) == b2);
            Press("3 first");
            RunUntil(() => Seat(3) == "Bet");

            RunUntil(() => Main == "Play" && State.Value >= 110);
            // A jackpot popup shows over seat 1 while it cashes out: the win plays when it closes.
            Settings.Model.Set("P1JackpotShow", true);
            Press("1 first");
            RunUntil(() => Seat(1) == "Take");
            Settings.Model.Set("P1JackpotShow", false);
            // WinInfo only comes once the popup has closed, even though the take happened while it
            // was shown.
            RunUntil(() => Settings.Model.Get("P1Status", RocketGame.EPilotPlayerStateType.Empty) == RocketGame.EPilotPlayerStateType.WinInfo);
            Assert.True(Bet(1).Kf >= 110);
            // The win is 200 × Kf / 100 in integers, so Kf 115 pays 230.
            Assert.Equal(200 * Bet(1).Kf / 100, Bet(1).Win);
            RunUntil(() => Balance(1) == b1 - 200 + (long)Bet(1).Win);
            // Seat 3 never cashed out, so the crash at 2.00x takes its 100.
            RunUntil(() => Main == "Lose");
            Assert.Equal("Lose", Seat(3));
            Assert.Equal(b3 - 100, Balance(3));

            RunUntil(() => Main == "Ready" && Seat(1) == "Ready" && Seat(3) == "Ready");
            // "second" raises seat 4's bet to 200, over its balance of 150. The bet fails with
            // Error and drops back to 100.
            SetBalance(4, 150);
            RunUntil(() => Balance(4) == 150);
            Press("4 second");
            Press("4 first");
            Assert.Equal("Error", Seat(4));
            Assert.Equal("Insufficient balance", Settings.Model.GetString("P4Error"));
            Assert.Equal(100, Settings.Model.GetInt("P4Bet"));
            RunUntil(() => Seat(4) == "Ready");
            NoExceptions();
        }

        [Fact]
        public void ScreenFollowsTheRoundInItsTexts()
        {
            var texts = new List<(string Path, string Text)>();
            // Records every text set on a TextMeshPro label, with its transform path and with
            // rich-text tags removed.
            Action<TMP_Text, string> record = (t, s) => texts.Add((PathOf(t.transform), Regex.Replace(s ?? "", "<.*?>", "")));
            TMP_Text.TextSet += record;
            try
            {
                // The crash at 310 should read as "3.10x" on the main multiplier and in the
                // history.
                NextRound(310);
                var moved = 0;
                // Counts background direction and colour changes during the flight.
                Settings.Model.EventManager.Bind("OnBackgroundDirectionChanged", () => moved++);
                Settings.Model.EventManager.Bind("OnBackgroundColorChanged", () => moved++);
                Press("1 first");
                RunUntil(() => Main == "Play" && State.Value >= 150);
                Press("1 first");
                RunUntil(() => Seat(1) == "Take");
                var bet = Bet(1);
                RunUntil(() => Main == "Ready" && Settings.Model.GetList<long>("History")?.FirstOrDefault() == 310);
                // Waits until the balance label has shown the seat's final balance, so all texts
                // of the round are in.
                RunUntil(() => Texts("Seat1/Panel/Balance").LastOrDefault() == Money((ulong)Balance(1), " EUR"));

                Assert.Equal("3.10x", Texts("MainKf/_tbKf").Last(s => s != ""));
                Assert.Contains("Nice!", Texts("KfStatus/tLabel"));
                // At least one line label reads like "1.50x -" and is not "1.00x -".
                Assert.Contains(Texts("KfLine/_container/"), s => Regex.IsMatch(s, @"^\d+\.\d\dx -$") && s != "1.00x -");
                Assert.Contains("1.0", Texts("BetTimer/timer/textTimer"));
                Assert.Contains("3.10x", Texts("HistoryItem(Clone)/tValue"));
                Assert.StartsWith("TAKE ", Texts("Seat1/Panel/Grab/_textAutoSizer/_text").Last());
                // Single also checks that the seat's multiplier label was set exactly once.
                Assert.Equal(Money(bet.Kf, "x"), Texts("Seat1/Panel/tKf").Single());
                Assert.Equal(Money(bet.Win, " EUR"), Texts("Seat1/Panel/winSumEffectAnim/_tValue").Single());
                Assert.True(moved > 2);
                Assert.Contains("+" + Money(bet.Win, ""), Texts("UFODrop"));
                NoExceptions();
            }
            finally
            {
                // Unhooks in finally, because the event is static and a failed assertion would
                // otherwise leave the handler recording into later tests.
                TMP_Text.TextSet -= record;
            }

            // Matches by substring of the path and keeps the order in which the texts were set.
            IEnumerable<string> Texts(string part) => texts.Where(t => t.Path.Contains(part)).Select(t => t.Text);
        }

        /// <summary>
        /// Joins names from the root down with "/", so a nested label gives "Seat1/Panel/tKf".
        /// </summary>
        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
