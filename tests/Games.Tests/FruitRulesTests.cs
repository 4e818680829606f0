/*
 * Tests one fruit seat's states directly, with no scene loaded. The constructor gives
 * Settings.Model a one-player GameModel with a bet cost of 1000 (shown as 10.00) in Bet status. It
 * adds the ready, risk, error and bet-ready states to a private FSM, sets a real balance of 5000
 * and starts the FSM in the ready state. Call invokes the states' private handlers by reflection,
 * and the tests read results back from the model's "P1" keys. The last test leaves the seat aside
 * and sends protobuf requests to the demo server taken from FruitTests.Server, queueing draws to
 * fix each outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FruitSlots._SRC;
using FruitSlots._SRC.Data;
using FruitSlots._SRC.FSM_PlayerFruit;
using FruitSlots._SRC.FSM_PlayerFruit.MiniGame;
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Translation;
using SolreTec.Common.GameComponents;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;
using static FruitSlots._SRC.EFruitsType;

namespace Games.Tests
{
    /// <summary>The rules of a fruit seat (its states on their own, a bet costing 10.00) and of the demo server's games.</summary>
    public class FruitRulesTests : EngineTest
    {
        private readonly FSM _seat = new();
        private readonly SPReadyFruit _ready = new(1);
        private readonly SPRiskReady _risk = new(1);

        public FruitRulesTests()
        {
            Settings.Model = new GameModel(new Dictionary<string, object> { ["MaxPlayerCount"] = 1, ["BetCost"] = 1000, ["GameStatus"] = EFruitGameStatus.Bet });
            foreach (var state in new FSMState[] { _ready, _risk, new SPErrorFruit(1), new SPBetReadyFruit(1) }) _seat.Add(state);
            // SilentSet stores the balance without raising a change event.
            BalanceReal(5000);
            _seat.Start(ReadyFruitS.Name);
        }

        private static void BalanceReal(long value) => Settings.Model.SilentSet("P1BalanceReal", value);
        private static Dictionary<EFruitsType, int> Bets => Settings.Model.Get<Dictionary<EFruitsType, int>>("P1PlayerBets");
        private static long Win => Settings.Model.GetLong("P1Win");
        private static bool InError => Settings.Model.GetBool("P1ErrorVisible");

        /// <summary>
        /// Looks up a non-public instance method by name. If the name is wrong, the null-forgiving
        /// access makes the call throw instead of doing nothing.
        /// </summary>
        private static object Call(object state, string method, params object[] args) =>
            state.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(state, args);

        [Fact]
        public void ABetStaysWithin0And99AndAStepIsCutToTheRoomLeft()
        {
            // Each tuple holds the current bet, the requested step and the step allowed. 97 plus 4
            // would pass 99, so only 2 is allowed. At 99, adding 1 allows 0. 2 minus 4 would go
            // below 0, so -2 is allowed. A step with room left comes back unchanged.
            foreach (var (bet, add, step) in new[] { (97, 4, 2), (99, 1, 0), (50, 4, 4), (2, -4, -2), (0, -1, 0), (50, -4, -4) })
            {
                Bets[Cherry] = bet;
                Assert.Equal(step, Call(_ready, "CheckChangeBet", Cherry, add));
            }

            // A large balance keeps the balance check out of the way. At 98, AddBet on sector 1
            // stops at 99. Lowering 1 by 4 removes the Cherry entry instead of storing 0.
            BalanceReal(1_000_000);
            Bets[Cherry] = 98;
            Call(_ready, "AddBet", 1, 4);
            Assert.Equal(99, Bets[Cherry]);
            Bets[Cherry] = 1;
            Call(_ready, "AddBet", 1, -4);
            Assert.False(Bets.ContainsKey(Cherry));
        }

        [Fact]
        public void RaisingTheTotalBetOrPlayingAboveTheRealBalanceShowsTheErrorAndReturnsToTheSector()
        {
            Call(_ready, "SelectBySector", 4, 0, true);
            // A balance of 5000 at 1000 per bet covers five bets on sector 4 (Bell). The sixth
            // press leaves the bet at 5 and shows the balance error.
            for (var i = 0; i < 6; i++) Call(_ready, "AddBet", 4, 1);
            Assert.Equal(5, Bets[Bell]);
            Assert.True(InError);
            Assert.Equal(Text.Get("app.error.balance"), Settings.Model.GetString("P1Error"));
            // Two seconds of updates hide the error and put the selection back on sector 4.
            _seat.DoUpdate(2);
            Assert.False(InError);
            Assert.Equal(4, Settings.Model.GetInt("P1SelectSector"));

            // With the balance at 2000, lowering the Bell bet to 4 raises no error. Playing 4 bets
            // (4000) shows the error. Once the balance is 4000, Play succeeds, the seat waits, and
            // the 4000 stake shows as a negative balance offset.
            BalanceReal(2000);
            Call(_ready, "AddBet", 4, -1);
            Assert.Equal(4, Bets[Bell]);
            Assert.False(InError);
            Call(_ready, "Play");
            Assert.True(InError);
            _seat.DoUpdate(2);
            BalanceReal(4000);
            Call(_ready, "Play");
            Assert.Equal(EFruitPlayerStatus.Wait, Settings.Model.Get("P1PlayerStatus", EFruitPlayerStatus.Unknown));
            Assert.Equal(-4000, Settings.Model.GetLong("P1BalanceOffset"));
        }

        [Fact]
        public void AWinOffsetIsRoundedUpToWholeBetsAndLeavesTheRiskGameWhenTheBalanceIsBelowABet()
        {
            var shown = new List<long>();
            Settings.Model.EventManager.Bind<long>("OnP1WinBetChanged", shown.Add);
            // Each result is raised through OnP1WinBetChanged. A win of 2500 less 1000 leaves
            // 1000, not 1500. 3000 less 1000 leaves 2000. 500 less 1000 stops at 0.
            foreach (var (win, offset, left) in new[] { (2500L, 1000L, 1000L), (3000L, 1000L, 2000L), (500L, 1000L, 0L) })
            {
                Settings.Model.Set("P1Win", win);
                _seat.Invoke("OnWinOffset", offset);
                Assert.Equal(left, Win);
            }

            Assert.Equal(new[] { 1000L, 2000L, 0L }, shown);
            Settings.Model.Set("P1Win", 3000L);
            // In the risk-ready state with a balance of 500, which is below one bet, the offset
            // empties the win and the risk game is switched off.
            _seat.Change(ReadyHiloS.Name);
            BalanceReal(500);
            _seat.Invoke("OnWinOffset", 1000L);
            Assert.Equal(0, Win);
            Assert.False(Settings.Model.GetBool("P1RiskGameActive"));
        }

        [Fact]
        public void TheRiskStakeHalvesDownToOneBetAndDoublesUpToTheBalance()
        {
            Settings.Model.Set("P1Win", 9000L);
            BalanceReal(20_000);
            _seat.Change(ReadyHiloS.Name);
            long[] Clicks(int button, int times) => Enumerable.Range(0, times).Select(_ =>
            {
                Call(_risk, "Click", button);
                return Win;
            }).ToArray();

            // Halving 9000 gives 4000, then 2000, then 1000, and stays at one bet (1000) after
            // that. The balance offset ends at -1000.
            Assert.Equal(new long[] { 4000, 2000, 1000, 1000 }, Clicks(FruitButtons.HiloHalf, 4));
            Assert.Equal(-1000, Settings.Model.GetLong("P1BalanceOffset"));
            // Starting from 1000, doubling gives 2000, 4000, 9000 and 18 000, then rises no
            // further, and the double button drops out of the active sectors.
            Assert.Equal(new long[] { 2000, 4000, 9000, 18_000, 18_000 }, Clicks(FruitButtons.HiloDouble, 5));
            Assert.DoesNotContain(FruitButtons.HiloDouble, Settings.Model.GetList<int>("P1ActiveSectors"));

            // Two halvings bring 18 000 down to 4000. With the balance at 5000, the next double is
            // refused: the win stays 4000 and the error shows.
            Clicks(FruitButtons.HiloHalf, 2);
            BalanceReal(5000);
            Clicks(FruitButtons.HiloDouble, 1);
            Assert.Equal(4000, Win);
            Assert.True(InError);
        }

        [Fact]
        public void DemoServerPaysCountTimesCostTimesPayPerHitAndDoublesTheStakeOrTakesIt()
        {
            // A direct connection with a no-op callback handles requests in process. The fresh
            // GUID token keeps this test's requests apart from other tokens.
            var connection = FruitTests.Server.Connect(_ => { });
            var token = ByteString.CopyFromUtf8(Guid.NewGuid().ToString());
            PClientResponse Send(PInstantFruitSlotGameRequest fruit = null, PDoubleGameRequest twice = null) =>
                connection.Handle(new PClientRequest { Token = token, InstantFruitSlot = fruit, Double = twice });
            var info = Send(new() { Info = new() }).InstantFruitSlot;
            var state = info.States.CurrentState.Id;
            // Queues the server's stop sector and groups the bets into one PInstantFruitSlotBet
            // per seat. It returns PrevState, which is the state just played.
            PInstantFruitSlotState Spin(int stop, ulong stateId, params (uint Seat, int Symbol, uint Count)[] bets)
            {
                FruitTests.Server.Draws.Enqueue(stop);
                return Send(new() { PlaceBet = { bets.GroupBy(b => b.Seat, b => new PInstantFruitSlotBetPlace { Symbol = b.Symbol, BetCount = b.Count })
                        .Select(g => new PInstantFruitSlotBet { PlaceId = g.Key, StateId = stateId, Places = { g } }) } })
                    .InstantFruitSlot.States.PrevState;
            }

            Assert.Equal(1000ul, info.Info.Bet);
            // Server sector 8 shows a Cherry (0): seat 1 wins 2 × 10.00 × 9; seat 2 cannot pay 500 bets, 9 is no seat.
            var cherry = Spin(8, state, (1, 0, 2), (1, 1, 1), (2, 0, 500), (9, 0, 1));
            var seat1 = cherry.Bets.Single();
            Assert.Equal(new ulong[] { 18_000, 0 }, seat1.Places.Select(p => p.Win));
            Assert.Equal((3000ul, 18_000ul), (seat1.TotalBet, seat1.TotalWin));
            // Seat 1 staked 3 × 1000 and won 18 000, so 100 000 - 3000 + 18 000 = 115 000. Seat
            // 2's refused bet leaves it at 100 000.
            Assert.Equal(new ulong[] { 115_000, 100_000 }, Send(new() { Info = new() }).Balances.Take(2).Select(b => b.Value));
            // Bets of the state just played are a repeat and change nothing; of another state, refused.
            PInstantFruitSlotGameResponse Again(ulong stateId) => Send(new() { PlaceBet = { new PInstantFruitSlotBet { PlaceId = 1, StateId = stateId } } }).InstantFruitSlot;
            Assert.Equal(cherry, Again(state).States.PrevState);
            Assert.Equal(PInstantFruitSlotsStatus.PInstantFruitSlotStatusNone, Again(state + 5).Status);

            // Server sector 14 is lucky blue: two more fruit sectors hit, each paying its symbol.
            var lucky = Spin(14, state + 1, Enumerable.Range(0, 8).Select(s => (3u, s, 1u)).ToArray());
            // Pay factors indexed by symbol 0 to 7; every Multi must be a whole multiple of its
            // symbol's pay.
            var pays = new[] { 9, 6, 9, 3, 9, 6, 9, 6 };
            Assert.Equal(3, lucky.Sectors.Count);
            Assert.Equal(2, lucky.Bets[0].Places.Sum(p => p.Multi / pays[p.Symbol]));
            Assert.All(lucky.Bets[0].Places, p => Assert.Equal(0, p.Multi % pays[p.Symbol]));
            Assert.Equal((ulong)lucky.Bets[0].Places.Sum(p => p.Multi * 1000), lucky.Bets[0].TotalWin);

            // Queues the coin draw before the double request. In the calls below, a coin of 1 wins
            // and a coin of 0 loses.
            PDoubleGameResponse Double(uint seat, ulong bet, int coin = 0)
            {
                FruitTests.Server.Draws.Enqueue(coin);
                return Send(twice: new() { Bet = new() { PlaceId = seat, Bet = bet } }).Double;
            }

            Assert.Equal(4000ul, Double(4, 2000, 1).Bet.Win);
            Assert.Equal(0ul, Double(4, 2000).Bet.Win);
            // Seat 4 gained 2000 and then lost 2000, so its balance is back to 100 000.
            Assert.Equal(100_000ul, Send(new() { Info = new() }).Balances[3].Value);
            // Clearing leftover draws means none of them reaches a later request.
            FruitTests.Server.Draws.Clear();
            // The double game refuses a zero stake, a stake above the 100 000 balance, and seat 0.
            Assert.Equal(PDoubleGameStatus.InvalidAmount, Double(4, 0).Status);
            Assert.Equal(PDoubleGameStatus.InsufficientBalance, Double(4, 100_001).Status);
            Assert.Equal(PDoubleGameStatus.Error, Double(0, 100).Status);
            FruitTests.Server.Draws.Clear();
        }
    }
}
