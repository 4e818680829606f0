/*
 * Tests the Rocket game's rules. Seat states are checked against refusals. The Ready state sets
 * the bet, a late cashout is counted in a stats bucket, and the demo server pays out and crashes.
 * RocketErrorTests runs in the full RocketScene and pushes seat FSMs straight into request states
 * with Change. RocketRulesTests builds a bare FSM with one real state plus an empty Idle, or talks
 * to LocalGameServer directly through a connection without any scene.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using RocketGame.FsmPlayer;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.LocalServer;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;
using static SolreTec.Common.StatsEventType;

namespace Games.Tests
{
    public class RocketErrorTests : RocketScene
    {
        [Fact]
        public void BetCancelAndTakeRefusalsSendTheSeatWhereTheStatusSays()
        {
            // The round crashes at 250. Seat 1 gets a balance of 50, below its bet, so its bet
            // request must end in Error with the server's message.
            NextRound(250);
            SetBalance(1, 50);
            SeatFsm(1).Change("BetWait");
            RunUntil(() => Seat(1) == "Error");
            Assert.Equal("Insufficient balance", Settings.Model.GetString("P1Error"));
            // Restores the start balance so the later bets in this test are not refused for money.
            SetBalance(1, LocalGameServer.StartBalance);
            // 123 is not a bet the server accepts, since the demo server test below gets WrongBet
            // for it. The status sends this seat to Wait, not to Error.
            Settings.Model.Set("P2Bet", 123);
            SeatFsm(2).Change("BetWait");
            RunUntil(() => Seat(2) == "Wait");
            Press("3 first");
            RunUntil(() => Seat(3) == "Bet");

            RunUntil(() => Main == "Play");
            // During Play, a bet request is refused and seat 3 stays in Bet. A cancel in the same
            // phase moves it on to Play.
            SeatFsm(3).Change("BetWait");
            RunUntil(() => Seat(3) == "Bet");
            SeatFsm(3).Change("BetCancel");
            RunUntil(() => Seat(3) == "Play");
            // The pilot bet carries the previous round's id, so the take is refused and the seat
            // lands in Lose.
            Settings.Model.Set("P4PilotBet", new PPilotBet { Id = State.Id - 1, Place = 4 });
            SeatFsm(4).Change("TakeWait");
            RunUntil(() => Seat(4) == "Lose");

            // A take in the bet phase falls back to Ready, in this round and again in the next.
            for (var round = 0; round < 2; round++)
            {
                NextRound(250);
                Press("1 first");
                RunUntil(() => Seat(1) == "Bet");
                SeatFsm(1).Change("TakeWait");
                // Run(1) makes sure TakeWait lasts through at least that step before the seat
                // falls back to Ready.
                Run(1);
                Assert.Equal("TakeWait", Seat(1));
                RunUntil(() => Seat(1) == "Ready");
            }
            NoExceptions();
        }
    }

    public class RocketRulesTests
    {
        /// <summary>
        /// Gives the FSM a state to leave to, so each Change("Ready") enters SPReady afresh and
        /// runs its bet rule again.
        /// </summary>
        private class Idle : FSMState
        {
        }

        [Fact]
        public void ReadyLowersTheBetToTheDefaultWhenIdleOrWithoutRealBalanceElseToWhatTheBalanceCovers()
        {
            (Settings.GlobalModel, Settings.Fsm) = (new SimpleModel(), null);
            // The globals are reset first so no scene FSM or model from an earlier test takes
            // part.
            Settings.Model = new GameModel(new() { { "BetArray", new[] { 100, 200, 500 } }, { "BetDefault", 200 }, { "MaxPlayerCount", 1 } });
            var fsm = new FSM();
            fsm.Add(new SPReady(1));
            fsm.Add(new Idle());

            // Sets both balances, sets the bet index silently and then refreshes it, and clears
            // the default-bet flag. A last input 301 s in the past marks the seat as idle. It
            // returns the P1Bet that Ready chose.
            int Ready(long balance, long real, int index, bool idle = false)
            {
                Settings.Model.Set("P1Balance", balance);
                Settings.Model.Set("P1BalanceReal", real);
                Settings.Model.Set("P1SetDefaultBet", false);
                Settings.Model.SilentSet("P1BetIndex", index);
                Settings.Model.Refresh("P1BetIndex");
                Settings.GlobalModel.Set("P1LastInputTime", DateTime.Now.AddSeconds(idle ? -301 : 0));
                fsm.Change("Idle");
                fsm.Change("Ready");
                return Settings.Model.GetInt("P1Bet");
            }

            // With BetArray 100/200/500 and default 200, the results are as follows. When idle,
            // the bet is 200. A balance of 100000 covers 500, so index 2 stays. A balance of 300
            // covers at most 200. A balance of 50 covers nothing and gets the smallest bet, 100.
            // With no real balance, index 2 drops to the default 200, while index 0 (100) is
            // already below it and stays.
            Assert.Equal(200, Ready(100000, 100000, 2, idle: true));
            Assert.Equal(500, Ready(100000, 100000, 2));
            Assert.Equal(200, Ready(300, 300, 2));
            Assert.Equal(100, Ready(50, 50, 2));
            Assert.Equal(200, Ready(600, 0, 2));
            Assert.Equal(100, Ready(600, 0, 0));
        }

        [Fact]
        public void LeavingTheWinAtOnceCountsALateCashoutInTheLargestBucketReached()
        {
            (Settings.GlobalModel, Settings.Model, Settings.Fsm) = (new SimpleModel(), new SimpleModel(), null);
            // STakeWin only needs the State value and the global event manager, so two
            // SimpleModels are enough.
            var fsm = new FSM();
            fsm.Add(new STakeWin(1));
            fsm.Add(new Idle());
            var seen = new List<StatsEventType>();
            Settings.GlobalModel.EventManager.Bind<int, StatsEventType>("OnStatsEvent", (_, type) => seen.Add(type));

            // Values are hundredths of the multiplier. 199 (1.99x) raises no event, which is why
            // nine values give eight events. 7500 (75x) is counted as x50, the largest bucket it
            // reached.
            foreach (var value in new ulong[] { 199, 200, 499, 500, 1000, 7500, 10000, 50000, 100000 })
            {
                Settings.Model.Set("State", new PPilotState { Value = value });
                fsm.Change("Take");
                fsm.Change("Idle");
            }

            Assert.Equal(new[]
            {
                rocket_take_timeout_x2, rocket_take_timeout_x2, rocket_take_timeout_x5, rocket_take_timeout_x10,
                rocket_take_timeout_x50, rocket_take_timeout_x100, rocket_take_timeout_x500, rocket_take_timeout_x1000
            }, seen);
        }

        [Fact]
        public void DemoServerPaysBetTimesValueAndEndsTheFlightAtItsCrashPoint()
        {
            var server = new LocalGameServer(true);
            var connection = server.Connect(_ => { });
            // Sets the server's crash point to 115, a 1.15x flight.
            typeof(LocalGameServer).GetField("_crash", RocketScene.Private)!.SetValue(server, 115UL);
            // Wraps each pilot request in a client request with a fixed token and a player count.
            PClientResponse Send(PPilotGameRequest pilot) => connection.Handle(new PClientRequest
                { Token = ByteString.CopyFromUtf8("rules"), Pilot = pilot, PlayersCount = new PPlayersCount() });
            // Polls with Info requests every 20 ms and fails the test once 30 s have passed.
            PPilotState Until(Func<PPilotState, bool> done)
            {
                var end = DateTime.Now.AddSeconds(30);
                PPilotState state;
                while (!done(state = Send(new() { Info = new() }).Pilot.State))
                {
                    Assert.True(DateTime.Now < end);
                    Thread.Sleep(20);
                }

                return state;
            }

            // A 500 bet at place 1 comes straight off seat 0's balance in the reply.
            Assert.Equal(LocalGameServer.StartBalance - 500, Send(new() { Bet = new() { Place = 1, Bet = 500 } }).Balances[0].Value);
            Send(new() { Bet = new() { Place = 2, Bet = 100 } });
            Assert.Equal(PPilotStatus.WrongBet, Send(new() { Bet = new() { Place = 3, Bet = 123 } }).Pilot.Status);
            ((PPilotState)typeof(LocalGameServer).GetField("_state", RocketScene.Private)!.GetValue(server)!).EndTime = 0;

            // The line above clears the end time in the server's own round state, read by
            // reflection. The wait then polls until Play shows a value above 1.00x.
            var play = Until(s => s.GameState == PEventGameState.Play && s.Value > 100);
            var take = Send(new() { Take = new() { Id = play.Id, Place = 1 } });
            // Kf lies between the first value seen above 100 and the crash point. The win is 500 ×
            // Kf / 100 in integers, so Kf 110 pays 550.
            Assert.InRange(take.Pilot.Bet.Kf, 101UL, 115UL);
            Assert.Equal(500 * take.Pilot.Bet.Kf / 100, take.Pilot.Bet.Win);
            Assert.Equal(LocalGameServer.StartBalance - 500 + take.Pilot.Bet.Win, take.Balances[0].Value);
            Assert.Equal(PPilotStatus.WrongBetState, Send(new() { Bet = new() { Place = 3, Bet = 100 } }).Pilot.Status);

            // The flight ends in the Win state at exactly the crash value, which becomes the
            // newest History entry.
            var crash = Until(s => s.GameState == PEventGameState.Win);
            Assert.Equal(115UL, crash.Value);
            Assert.Equal(115L, Send(new() { Info = new() }).Pilot.History[0]);
            // A take after the crash gets WrongState, and place 2 keeps only the lost 100.
            var late = Send(new() { Take = new() { Id = crash.Id, Place = 2 } });
            Assert.Equal(PPilotStatus.WrongState, late.Pilot.Status);
            Assert.Equal(LocalGameServer.StartBalance - 100, late.Balances[1].Value);
        }
    }
}
