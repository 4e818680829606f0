using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.LocalServer
{
    /// <summary>
    /// Stands in for the game server's fruit and double games, played per device. Placing the bets of the current
    /// state spins the 24-sector wheel once: it stops on a random sector; a lucky sector there adds 2 (blue) or 3
    /// (purple) random fruit sectors as further hits. Each place pays BetCount × BetCost × Multi, Multi being the
    /// symbol's pay times the hits showing it. The double wins twice the stake or nothing, even odds.
    /// </summary>
    public partial class LocalGameServer
    {
        /// <summary>
        /// The price of one bet on one symbol: a hundredth of the start balance, so a seat can stake more than it has.
        /// </summary>
        public const ulong BetCost = 1000;
        /// <summary>
        /// The wheel by the client's sector index (Reels.Initialize): symbols 0–7 (Cherry, Orange, Banana, Bell,
        /// Watermelon, Grapes, Triple, Bar), 8 lucky blue, 9 lucky purple. The server counts the other way round
        /// (Reels.TransformToSectorId): its sector s is the client's 23 − s.
        /// </summary>
        static readonly int[] Wheel = { 5, 7, 2, 2, 3, 3, 1, 6, 6, 8, 3, 5, 5, 7, 0, 0, 3, 1, 1, 4, 4, 9, 3, 7 };
        const int LuckyBlue = 8;
        /// <summary>
        /// The pay of a hit by symbol: about 18 / the number of sectors showing it.
        /// </summary>
        static readonly int[] Pays = { 9, 6, 9, 3, 9, 6, 9, 6 };

        /// <summary>
        /// Draws taken before random ones, in order: a spin's stop sector, a double's coin (1 wins). Tests queue them.
        /// </summary>
        public readonly ConcurrentQueue<int> Draws = new();

        static int SymbolAt(int sector) => Wheel[Wheel.Length - 1 - sector];

        int Draw(int count) => Draws.TryDequeue(out var draw) ? draw : _random.Next(count);

        PInstantFruitSlotInfo FruitInfo() => new()
        {
            StateName = _rtp, ValueFormat = "{0:point:}", Language = "en", BannerUrl = "", DisableLogo = false,
            Flags = { _flags.Select(f => new PClientFlag { Key = f.Key, Value = f.Value }) }, Bet = BetCost,
            Jackpots = { new PEventJackpot { JackpotName = "Jackpot", Accumulate = _jackpot } }
        };

        /// <summary>
        /// The jackpot shown with the info: it starts at 500.00 and grows by a hundredth of every stake.
        /// </summary>
        ulong _jackpot = 50000;

        /// <summary>
        /// Info, or the bets of the current state (none at all spins too). Bets of the previous state are a repeat
        /// and change nothing; of any other state, refused.
        /// </summary>
        PInstantFruitSlotGameResponse HandleFruit(Device device, PInstantFruitSlotGameRequest request)
        {
            var response = new PInstantFruitSlotGameResponse { Status = PInstantFruitSlotsStatus.PInstantFruitSlotStatusOk };
            if (request.Info != null)
                response.Info = FruitInfo();
            else if (request.PlaceBet.All(b => b.StateId == device.FruitStateId))
                Spin(device, request.PlaceBet);
            else if (!request.PlaceBet.All(b => b.StateId == device.FruitPrev?.Id))
            {
                response.Status = PInstantFruitSlotsStatus.PInstantFruitSlotStatusNone;
                response.StatusDescription = $"Wrong state, the current is {device.FruitStateId}";
            }
            response.States = new PInstantFruitSlotStates
            {
                CurrentState = new PInstantFruitSlotState { Id = device.FruitStateId }, PrevState = device.FruitPrev?.Clone()
            };
            return response;
        }

        /// <summary>
        /// A seat's bet is taken when its seat is 1..Seats, its places are symbols 0–7 with a count, and its
        /// balance pays the cost; others are left out of the result.
        /// </summary>
        void Spin(Device device, IEnumerable<PInstantFruitSlotBet> bets)
        {
            var stop = Draw(Wheel.Length);
            var sectors = new List<uint> { (uint)stop };
            if (SymbolAt(stop) >= LuckyBlue)
                sectors.AddRange(Enumerable.Range(0, Wheel.Length).Where(s => SymbolAt(s) < LuckyBlue).OrderBy(_ => _random.Next())
                    .Take(SymbolAt(stop) == LuckyBlue ? 2 : 3).Select(s => (uint)s));
            var state = new PInstantFruitSlotState { Id = device.FruitStateId++, Sectors = { sectors } };
            foreach (var bet in bets)
            {
                var places = bet.Places.Where(p => p.Symbol is >= 0 and < LuckyBlue && p.BetCount > 0).ToList();
                var cost = (ulong)places.Sum(p => (long)p.BetCount) * BetCost;
                if (bet.PlaceId is < 1 or > Seats || places.Count == 0 || device.Balances[bet.PlaceId] < cost)
                    continue;
                var result = new PInstantFruitSlotBet { PlaceId = bet.PlaceId, StateId = state.Id, TotalBet = cost };
                foreach (var place in places)
                {
                    var multi = Pays[place.Symbol] * sectors.Count(s => SymbolAt((int)s) == place.Symbol);
                    result.Places.Add(new PInstantFruitSlotBetPlace
                        { Symbol = place.Symbol, BetCount = place.BetCount, Multi = multi, Win = place.BetCount * BetCost * (ulong)multi });
                    result.TotalWin += result.Places[^1].Win;
                }
                device.Balances[bet.PlaceId] = device.Balances[bet.PlaceId] - cost + result.TotalWin;
                _jackpot += cost / 100;
                state.Bets.Add(result);
            }
            device.FruitPrev = state;
        }

        /// <summary>
        /// Stakes Bet of the seat's balance: Error for a seat out of 1..Seats, InvalidAmount for 0,
        /// InsufficientBalance when the balance is short.
        /// </summary>
        PDoubleGameResponse HandleDouble(Device device, PDoubleGameRequest request)
        {
            var bet = request.Bet ?? new PDoubleGameBet();
            var status = bet.PlaceId is < 1 or > Seats ? PDoubleGameStatus.Error
                : bet.Bet == 0 ? PDoubleGameStatus.InvalidAmount
                : device.Balances[bet.PlaceId] < bet.Bet ? PDoubleGameStatus.InsufficientBalance
                : PDoubleGameStatus.Ok;
            if (status != PDoubleGameStatus.Ok)
                return new PDoubleGameResponse { Status = status, StatusDescription = status.ToString() };
            var result = new PDoubleGameBet { PlaceId = bet.PlaceId, Bet = bet.Bet, Win = Draw(2) == 0 ? 0 : bet.Bet * 2 };
            device.Balances[bet.PlaceId] = device.Balances[bet.PlaceId] - bet.Bet + result.Win;
            return new PDoubleGameResponse { Status = PDoubleGameStatus.Ok, Bet = result };
        }
    }
}
