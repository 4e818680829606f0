/*
 * Plays the Fruit slots game end to end in demo mode. The constructor switches the configured game
 * type to FruitsSlot and turns on Scenes.Demo. It then connects four seats' button panels, loads
 * the first scene, and runs until the game is in Bet with every seat Ready. Input only goes
 * through ButtonPanel.Input lines such as "1 first" or "2 down", which Press repeats until a model
 * condition holds. Results are read from Settings.Model's per-seat fields, from texts caught by
 * the TMP_Text.TextSet hook, and from the ReelSector frames. Queued draws on the demo server
 * decide where the wheel stops. Dispose undoes the hook, the demo flag and the game type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Device;
using FruitSlots._SRC;
using FruitSlots._SRC.Data;
using FruitSlots._SRC.Field;
using GameHost;
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec;
using SolreTec.Common;
using SolreTec.Common.Internal.LocalServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;
using static FruitSlots._SRC.Data.EFruitPlayerStatus;
using static FruitSlots._SRC.EFruitsType;

namespace Games.Tests
{
    /// <summary>The Fruit slots game as the host builds it, played on the seats' panels against the demo server.</summary>
    public class FruitTests : EngineTest
    {
        /// <summary>
        /// The configured game type, saved so that Dispose can restore it.
        /// </summary>
        private readonly EGameType _game = Cfg.GameCfg.GameType;
        /// <summary>Texts set in the game, by their label's path below the game's object.</summary>
        private readonly List<(string Path, string Text)> _labels = new();
        /// <summary>
        /// The game's clone object, found through the first label set beneath it. Sectors and the
        /// Child lookups depend on it.
        /// </summary>
        private Transform _root;

        /// <summary>
        /// Reads the private static Server field by reflection; FruitRulesTests uses the same
        /// server.
        /// </summary>
        internal static LocalGameServer Server => (LocalGameServer)typeof(GameTcpClientLocal)
            .GetField("Server", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

        public FruitTests()
        {
            Cfg.GameCfg.GameType = EGameType.FruitsSlot;
            Scenes.Demo = true;
            // Drops draws left by earlier tests, so the wheel only stops where this test queues
            // it.
            Server.Draws.Clear();
            // The hook is attached before the scene loads, so texts set during the first frames
            // are captured too.
            TMP_Text.TextSet += OnLabel;
            ButtonPanel.Connect(1, 2, 3, 4);
            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => Status == EFruitGameStatus.Bet && Enumerable.Range(1, Scenes.Seats).All(s => Player(s) == Ready));
        }

        public override void Dispose()
        {
            TMP_Text.TextSet -= OnLabel;
            Scenes.Demo = false;
            Cfg.GameCfg.GameType = _game;
            base.Dispose();
        }

        private void OnLabel(TMP_Text label, string text)
        {
            var path = label.name;
            var t = label.transform.parent;
            // Builds the path upward until it reaches the clone. For example, a label _timer under
            // Info gives "Info/_timer". Labels outside the game never reach the clone and are
            // ignored.
            for (; t != null && t.name != "FruitSlots(Clone)"; t = t.parent) path = t.name + "/" + path;
            if (t == null) return;
            _root = t;
            _labels.Add((path, text));
        }

        private IEnumerable<string> Texts(string path) => _labels.Where(l => l.Path == path).Select(l => l.Text);

        /// <summary>The texts of a label, each repeat in a row once.</summary>
        private string[] Changes(string path) => Texts(path).Where((t, i) => i == 0 || Texts(path).ElementAt(i - 1) != t).ToArray();

        private static DynamicModel M => Settings.Model;
        private static EFruitGameStatus Status => M.Get("GameStatus", EFruitGameStatus.Unknown);
        /// <summary>
        /// seat.Field builds that seat's model key for the field; def is returned while the key is
        /// missing.
        /// </summary>
        private static T Seat<T>(int seat, string field, T def = default) => M.Get(seat.Field(field), def);
        private static EFruitPlayerStatus Player(int seat) => Seat(seat, "PlayerStatus", Unknown);
        private static int Bets(int seat, EFruitsType fruit) => Seat<Dictionary<EFruitsType, int>>(seat, "PlayerBets")?.GetValueOrDefault(fruit) ?? 0;
        private static long Balance(int seat) => Seat(seat, "Balance", 0L);

        /// <summary>Presses until done: the seat ignores a press too soon after the last one.</summary>
        private static void Press(string line, Func<bool> done, Action before = null) => RunUntil(() => done() || Pressed(line, done, before));

        private static bool Pressed(string line, Func<bool> done, Action before)
        {
            before?.Invoke();
            ButtonPanel.Input(line);
            return done();
        }

        /// <summary>
        /// Presses up or down repeatedly until the seat's selected sector is the one wanted.
        /// </summary>
        private static void Scroll(int seat, int sector, string way = "down") => Press($"{seat} {way}", () => Seat(seat, "SelectSector", 0) == sector);

        /// <summary>Scrolls to the fruit and bets on it once.</summary>
        private static void Bet(int seat, EFruitsType fruit, string way = "down")
        {
            // A fruit's sector is one above its enum value.
            Scroll(seat, (int)fruit + 1, way);
            var bets = Bets(seat, fruit);
            // The count is read before pressing, so the wait ends after exactly one more bet.
            Press($"{seat} first", () => Bets(seat, fruit) == bets + 1);
        }

        /// <summary>Scrolls the seats to Play, then presses it on each, so they play the same round.</summary>
        private static void Play(params int[] seats)
        {
            // Every seat scrolls first and presses afterwards, so all of them join the same round.
            foreach (var seat in seats) Scroll(seat, FruitButtons.Play);
            foreach (var seat in seats) Press($"{seat} first", () => Player(seat) == Wait);
        }

        private ReelSector[] Sectors => _root.GetComponentsInChildren<ReelSector>(true);

        /// <summary>
        /// A sector counts as lit when its frame image shows the WinFrame sprite. The result holds
        /// indexes in Sectors order.
        /// </summary>
        private int[] Lit => Sectors.Select((s, i) => (s, i)).Where(p => Child(p.s, "frame").GetComponent<Image>().sprite?.name == "WinFrame").Select(p => p.i).ToArray();

        /// <summary>
        /// Walks the path one child name at a time; First throws if a name is missing.
        /// </summary>
        private static Transform Child(Component parent, string path) => path.Split('/').Aggregate(parent.transform,
            (t, name) => Enumerable.Range(0, t.childCount).Select(t.GetChild).First(c => c.name == name));

        [Fact]
        public void RoundGoesFromConfirmedBetsThroughTheSpinToTheWinAndBackToReady()
        {
            var statuses = new List<EFruitGameStatus>();
            M.EventManager.Bind<EFruitGameStatus>("OnGameStatusChanged", statuses.Add);
            RunUntil(() => M.GetBool("FieldIdleActive"));
            Bet(1, Bar, "up");
            // The server's sector 0 is the client's last, a Bar.
            Server.Draws.Enqueue(0);
            Play(1);
            RunUntil(() => statuses.Contains(EFruitGameStatus.Win));

            Assert.False(M.GetBool("FieldIdleActive"));
            // The last four timer texts count 3, 2, 1 and then clear.
            Assert.Equal(new[] { "3", "2", "1", "" }, Texts("Info/_timer").TakeLast(4));
            Assert.Equal(new[] { 23 }, Lit);
            Assert.Equal(Bar, Sectors[23].CurrentType);
            Assert.Equal(99_000, Balance(1));
            RunUntil(() => Player(1) == Ready && Status == EFruitGameStatus.Bet);
            Assert.Equal(new[] { EFruitGameStatus.PlayStart, EFruitGameStatus.PlayStop, EFruitGameStatus.Win, EFruitGameStatus.Bet }, statuses);
            Assert.Empty(Lit);
            // Trace: 100 000 less the 1000 stake is 99 000 during the win. Adding the 6000 win
            // gives 105 000.
            Assert.Equal(105_000, Balance(1));
        }

        [Fact]
        public void SeatScrollsBetsHoldsClearsPlaysCancelsWinsOrLosesAndStopsAStakeAboveTheBalance()
        {
            Bet(1, Banana);
            // The second button clears the bet on the selected fruit.
            Press("1 second", () => Bets(1, Banana) == 0);
            var counts = new List<int>();
            ButtonPanel.Input("1 first down");
            // A longer hold adds more at a time.
            RunUntil(() =>
            {
                // Records each new count, and stops as soon as two neighbouring counts differ by
                // more than one, which shows the held button speeding up.
                if (counts.Count == 0 || counts[^1] != Bets(1, Banana)) counts.Add(Bets(1, Banana));
                return counts.Zip(counts.Skip(1)).Any(p => p.Second - p.First > 1);
            });
            ButtonPanel.Input("1 first up");
            // The Clear button removes the bet, and the selection then sits on the Bet button.
            Scroll(1, FruitButtons.Clear, "up");
            Press("1 first", () => Bets(1, Banana) == 0);
            Assert.Equal(FruitButtons.Bet, Seat(1, "SelectSector", 0));

            Scroll(1, 4);
            // Before every press, the real balance is silently dropped to 500, below one bet, so
            // the bet is refused and the error shows.
            Press("1 first", () => Seat(1, "ErrorVisible", false), () => M.SilentSet("P1BalanceReal", 500L));
            Assert.Equal("Insufficient balance", Seat<string>(1, "Error"));
            Assert.Equal(0, Bets(1, Bell));
            RunUntil(() => Player(1) == Ready && !Seat(1, "ErrorVisible", false));
            Assert.Equal(4, Seat(1, "SelectSector", 0));
            RunUntil(() => Seat(1, "BalanceReal", 0L) == 100_000);

            Press("1 first", () => Bets(1, Bell) == 1);
            Play(1);
            Assert.Equal(99_000, Balance(1));
            // Take while waiting cancels the play and returns the stake, so the balance goes from
            // 99 000 back to 100 000.
            Press("1 take", () => Player(1) == Ready);
            Assert.Equal(100_000, Balance(1));

            Bet(2, Bar, "up");
            // The server's sector 1 is the client's 22nd, a Bell.
            Server.Draws.Enqueue(1);
            Play(1, 2);
            RunUntil(() => Player(1) == EFruitPlayerStatus.Win);
            Assert.Equal(99_000, Balance(1));
            RunUntil(() => Player(1) == Ready && Player(2) == Ready);
            // Seat 1 wins 3000 on one Bell: 100 000 - 1000 + 3000 = 102 000. Seat 2's Bar loses
            // its 1000.
            Assert.Equal(102_000, Balance(1));
            Assert.Equal(99_000, Balance(2));
        }

        [Fact]
        public void RiskGameHalvesAndDoublesTheWinThenDoublesItOrLosesItAndTakeKeepsIt()
        {
            Bet(1, Bar, "up");
            Bet(2, Bar, "up");
            // The server's sector 0 is the client's last, a Bar: both seats win 60.00.
            Server.Draws.Enqueue(0);
            Play(1, 2);
            RunUntil(() => Player(1) == EFruitPlayerStatus.Win && Player(2) == EFruitPlayerStatus.Win);
            Press("1 double", () => Seat(1, "RiskGameActive", false));
            Press("2 double", () => Seat(2, "RiskGameActive", false));
            // Entering the risk game selects Take Points first.
            Assert.Equal(FruitButtons.HiloTakePoints, Seat(1, "SelectSector", 0));

            Scroll(1, FruitButtons.HiloHalf, "up");
            Press("1 double", () => Seat(1, "Win", 0L) == 3000);
            // Halving the 6000 win leaves 3000 in play, and the balance reaches 102 000.
            Assert.Equal(102_000, Balance(1));
            Scroll(1, FruitButtons.HiloDouble);
            Press("1 double", () => Seat(1, "Win", 0L) == 6000);
            Press("1 double", () => Seat(1, "Win", 0L) == 12_000);
            Scroll(1, FruitButtons.HiloSmall);
            Server.Draws.Enqueue(1);
            // With HiloSmall selected, draw 1 wins and doubles 12 000 to 24 000; the card shows a
            // value from 1 to 7.
            Press("1 double", () => Player(1) == EFruitPlayerStatus.Win);
            Assert.InRange(int.Parse(Texts("Seat1/RiskCard/_doubleText").Last()), 1, 7);
            Assert.Equal(24_000, Seat(1, "Win", 0L));
            RunUntil(() => Seat(1, "SelectSector", 0) == FruitButtons.HiloTakePoints);
            Press("1 double", () => Player(1) == Ready && !Seat(1, "RiskGameActive", false));
            // Trace: 102 000 less the 3000 and 6000 added by the two doubles is 93 000. Taking 24
            // 000 gives 117 000.
            Assert.Equal(117_000, Balance(1));

            Scroll(2, FruitButtons.HiloBig, "up");
            // With HiloBig selected, draw 0 loses: the win drops to 0 and the balance stays at 99
            // 000.
            Server.Draws.Enqueue(0);
            Press("2 double", () => Player(2) == Lose);
            Assert.InRange(int.Parse(Texts("Seat2/RiskCard/_doubleText").Last()), 1, 7);
            RunUntil(() => Player(2) == Ready);
            Assert.Equal(0, Seat(2, "Win", 0L));
            Assert.Equal(99_000, Balance(2));
        }

        [Fact]
        public void ScreenFollowsTheSeatInTooltipsPlatesStatusPanelsWinsAndJackpots()
        {
            Assert.Equal("Jackpot", Texts("Jackpots/Jackpot1/_name").Last());
            Assert.Matches(@"^\d+\.\d\d$", Texts("Jackpots/Jackpot1/_value").Last());
            Assert.False(Child(_root, "Jackpots/Jackpot2").gameObject.activeSelf);
            // A bet cost of 1000 is shown as "10.00".
            Assert.Equal("BET 10.00", Texts("Seat1/BetCost/betText").Last());

            Bet(1, Bar, "up");
            Server.Draws.Enqueue(0);
            Play(1);
            RunUntil(() => Player(1) == EFruitPlayerStatus.Win);
            RunUntil(() => Child(_root, "Seat1/Status/Win").gameObject.activeSelf);
            // Trace: 105 000 is shown as "1050.00".
            RunUntil(() => Player(1) == Ready && Texts("Seat1/Player/_balanceReal").Last() == "1050.00");

            Assert.Equal("1", Texts("Seat1/Player/idText").Last());
            Assert.Equal("01", Texts("Seat1/Bar/Count/_valueText").Last());
            Assert.Equal("1", Texts("Seat1/Player/_tTotalBet/_text").Last());
            // The tooltip's formula is count × pay × bet cost, so 1 × 6 × 10.00 = 60.00.
            Assert.Equal(new[] { "Place your bets", "Waiting for the round", "Good luck!", "1×6×10.00=60.00", "Place your bets" },
                Changes("Tooltips/Tooltip1/formulaText"));
            Assert.Equal(new[] { "READY", "PLAYING", "READY" }, Changes("Seat1/WaitPlate/_readyText"));
            Assert.Equal("+60.00", Texts("Seat1/Win/_winSum").Last());
            Assert.True(Child(_root, "Seat1/Status/Ready").gameObject.activeSelf);
            Assert.False(Child(_root, "Seat1/Status/Win").gameObject.activeSelf);
        }

        [Fact]
        public void WheelLightsTheServersSectorCountedBackwardsAndFliesAStarToEachLuckyHit()
        {
            // Uses a direct connection and a fresh token. It spins once on each server sector s,
            // betting 1 on every symbol from seat s % 8 + 1, with the state id rising by one each
            // time.
            var connection = Server.Connect(_ => { });
            var token = ByteString.CopyFromUtf8(Guid.NewGuid().ToString());
            var state = connection.Handle(new PClientRequest { Token = token, InstantFruitSlot = new() { Info = new() } }).InstantFruitSlot.States.CurrentState.Id;
            for (var s = 0; s < 24; s++)
            {
                Server.Draws.Enqueue(s);
                var spin = connection.Handle(new PClientRequest
                {
                    Token = token, InstantFruitSlot = new()
                    {
                        PlaceBet = { new PInstantFruitSlotBet { PlaceId = (uint)s % 8 + 1, StateId = state++, Places = { Enumerable.Range(0, 8).Select(f => new PInstantFruitSlotBetPlace { Symbol = f, BetCount = 1 }) } } }
                    }
                }).InstantFruitSlot.States.PrevState;
                // Server sector s appears as client sector 23 - s.
                var symbol = Sectors[23 - s].CurrentType;
                // A fruit sector pays only its own symbol. LuckyBlue brings 3 hit sectors, and the
                // other lucky type brings 4.
                if (symbol < LuckyBlue)
                    Assert.Equal(new[] { (int)symbol }, spin.Bets.Single().Places.Where(p => p.Win > 0).Select(p => p.Symbol));
                else
                    Assert.Equal(symbol == LuckyBlue ? 3 : 4, spin.Sectors.Count);
            }

            M.EventManager.Invoke("OnReelsStart");
            // The reel events are raised directly, with no server involved. Stops 14, 0 and 5
            // light sectors 23 - 14 = 9, 23 and 18.
            M.EventManager.Invoke("OnReelsStop", new uint[] { 14, 0, 5 });
            RunUntil(() => Lit.Length == 3);
            Assert.Equal(new[] { 9, 18, 23 }, Lit);
            Assert.Equal(LuckyBlue, Sectors[9].CurrentType);
            // Stars fly to the two fruit hits, 23 and 18. Stars left at the origin are filtered
            // out.
            Assert.Equal(new[] { Sectors[23].transform.position, Sectors[18].transform.position },
                _root.GetComponentsInChildren<ReelsLuckyStar>(true).Select(s => s.transform.position).Where(p => !p.Equals(Vector3.zero)));
        }
    }
}
