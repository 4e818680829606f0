using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.LocalServer
{
    /// <summary>
    /// Stands in for the game server's pilot (rocket) game: one round after another for every device. Bet phase
    /// (BetTime) → Play (each tick the value, in hundredths, rises from 100 as 100 + 2.5·t² with t in seconds,
    /// until the crash point drawn at the round's start) → Win, the round over (WinTime) → Bet of the next round.
    /// A seat holds one bet per round; a take pays bet × value / 100. Bots bet and cash out at their own points.
    /// </summary>
    public partial class LocalGameServer
    {
        public static readonly TimeSpan TickTime = TimeSpan.FromMilliseconds(200);
        public TimeSpan BetTime = TimeSpan.FromSeconds(10);
        public TimeSpan WinTime = TimeSpan.FromSeconds(3);
        static readonly uint[] PilotBets = { 100, 200, 500, 1000, 2000, 5000 };
        const ulong MaxValue = 100000;
        const int HistoryLength = 20;
        static readonly string[] BotNames = { "Alex", "Maria", "Ivan", "Olga", "Pedro", "Lena", "Tom", "Nina", "Max", "Sara", "Igor", "Kate" };

        readonly PPilotState _state = new();
        ulong _crash;
        readonly List<(PPilotBot Bot, ulong Bet, ulong Target)> _bots = new();
        /// <summary>
        /// Crash values, the newest first.
        /// </summary>
        readonly List<long> _history = new();
        int _quietTicks;

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>
        /// The crash point: 96 / (1 − u) hundredths for u uniform in [0, 1), so 96 % of the stake comes back on
        /// average; at least 100, at most MaxValue.
        /// </summary>
        void NewRound()
        {
            var now = Now;
            _state.Id++;
            _state.GameState = PEventGameState.Bet;
            _state.Value = 100;
            _state.Tick = 0;
            _state.StartTime = _state.CurrentTime = now;
            _state.EndTime = now + (long)BetTime.TotalMilliseconds;
            _crash = (ulong)Math.Clamp(96 / (1 - _random.NextDouble()), 100, MaxValue);
            foreach (var device in _devices.Values)
                device.PilotBets.Clear();
            _bots.Clear();
            foreach (var name in BotNames.OrderBy(_ => _random.Next()).Take(_random.Next(3, BotNames.Length)))
                _bots.Add((new PPilotBot { Token = ByteString.CopyFromUtf8(name), Name = name },
                    PilotBets[_random.Next(PilotBets.Length)], (ulong)(100 + _random.Next(5, 400))));
        }

        /// <summary>
        /// Moves the round on; pushes the state to the pilot connections every tick in Play and on a phase change,
        /// else once a second.
        /// </summary>
        void Tick()
        {
            List<(Connection, PClientResponse)> pushes;
            lock (_lock)
            {
                var now = Now;
                var phase = _state.GameState;
                if (phase == PEventGameState.Bet && now >= _state.EndTime)
                {
                    _state.GameState = PEventGameState.Play;
                    _state.StartTime = now;
                    _state.EndTime = 0;
                }
                else if (phase == PEventGameState.Play)
                {
                    _state.Tick++;
                    _state.Value = Math.Min(100 + _state.Tick * _state.Tick / 10, _crash);
                    foreach (var bot in _bots.Where(b => b.Bot.Win == 0 && b.Target < _crash && b.Target <= _state.Value))
                        bot.Bot.Win = bot.Bet * bot.Target / 100;
                    if (_state.Value >= _crash)
                    {
                        _state.GameState = PEventGameState.Win;
                        _state.StartTime = now;
                        _state.EndTime = now + (long)WinTime.TotalMilliseconds;
                        _history.Insert(0, (long)_crash);
                        if (_history.Count > HistoryLength)
                            _history.RemoveAt(HistoryLength);
                    }
                }
                else if (phase == PEventGameState.Win && now >= _state.EndTime)
                    NewRound();

                _state.CurrentTime = now;
                if (phase == _state.GameState && phase != PEventGameState.Play && ++_quietTicks < 5)
                    return;
                _quietTicks = 0;
                pushes = Subscribed(PModule.PGamesPilot, d => new PClientResponse { Pilot = PilotResponse(d) });
            }
            Send(pushes);
        }

        /// <summary>
        /// The round's state, the device's bets of this round, the history and the bots: the bots and every
        /// device's bets (named by token and seat).
        /// </summary>
        PPilotGameResponse PilotResponse(Device device) => new()
        {
            State = _state.Clone(),
            Bets = { device.PilotBets.Values.Select(b => b.Clone()) },
            History = { _history },
            Bots =
            {
                _bots.Select(b => b.Bot.Clone()),
                _devices.Values.SelectMany(d => d.PilotBets.Values.Select(b => new PPilotBot
                    { Token = d.Token, Name = $"{Convert.ToHexStringLower(d.Token.Span)[..4]}-{b.Place}", Win = b.Win, Id = b.Id }))
            }
        };

        PPilotGameResponse HandlePilot(Device device, PPilotGameRequest request)
        {
            PPilotBet bet = null;
            var status = request.Bet != null ? PlaceBet(device, request.Bet, out bet)
                : request.UnBet != null ? UnBet(device, request.UnBet)
                : request.Take != null ? Take(device, request.Take, out bet)
                : PPilotStatus.None;
            var response = PilotResponse(device);
            if (status != PPilotStatus.None)
            {
                response.Status = status;
                response.StatusDescription = status.ToString();
            }
            else if (bet != null)
                response.Bet = bet.Clone();
            if (request.Info != null)
                response.Info = new PPilotInfo
                {
                    Bets = { PilotBets }, BetDefault = PilotBets[0], TickTime = (ulong)TickTime.TotalMilliseconds,
                    StateName = _rtp, ValueFormat = "{0:point:}", Language = "en"
                };
            if (request.Ping != null)
                response.Ping = new PPilotPing { Time = request.Ping.Time };
            return response;
        }

        /// <summary>
        /// Only in the Bet phase, one of the offered sizes, on a seat that has no bet yet (a repeated bet gives the
        /// one placed) and can pay it.
        /// </summary>
        PPilotStatus PlaceBet(Device device, PPilotBet request, out PPilotBet bet)
        {
            bet = null;
            if (_state.GameState != PEventGameState.Bet)
                return PPilotStatus.WrongBetState;
            if (request.Place is < 1 or > Seats || !PilotBets.Any(b => b == request.Bet))
                return PPilotStatus.WrongBet;
            if (device.PilotBets.TryGetValue(request.Place, out bet))
                return PPilotStatus.None;
            if (device.Balances[request.Place] < request.Bet)
                return PPilotStatus.InsufficientBalance;
            device.Balances[request.Place] -= request.Bet;
            device.PilotBets[request.Place] = bet = new PPilotBet { Id = _state.Id, Place = request.Place, Bet = request.Bet };
            return PPilotStatus.None;
        }

        /// <summary>
        /// Gives the stake back, in the Bet phase of the bet's round; a seat with no bet has nothing to cancel.
        /// </summary>
        PPilotStatus UnBet(Device device, PPilotUnBet request)
        {
            if (request.Id != _state.Id)
                return PPilotStatus.WrongState;
            if (!device.PilotBets.TryGetValue(request.Place, out var bet))
                return PPilotStatus.None;
            if (_state.GameState != PEventGameState.Bet)
                return PPilotStatus.WrongBetState;
            device.Balances[request.Place] += bet.Bet;
            device.PilotBets.Remove(request.Place);
            return PPilotStatus.None;
        }

        /// <summary>
        /// Cashes the bet out at the round's current value, in the Play phase of its round; a bet already taken is
        /// given as it is.
        /// </summary>
        PPilotStatus Take(Device device, PPilotTake request, out PPilotBet bet)
        {
            bet = null;
            if (request.Id != _state.Id)
                return PPilotStatus.WrongState;
            if (!device.PilotBets.TryGetValue(request.Place, out bet))
                return PPilotStatus.WrongBet;
            if (bet.Status == PPilotBetStatus.Win)
                return PPilotStatus.None;
            if (_state.GameState != PEventGameState.Play)
                return _state.GameState == PEventGameState.Bet ? PPilotStatus.WrongBetState : PPilotStatus.WrongState;
            bet.Kf = _state.Value;
            bet.Win = bet.Bet * bet.Kf / 100;
            bet.Status = PPilotBetStatus.Win;
            device.Balances[request.Place] += bet.Win;
            return PPilotStatus.None;
        }
    }
}
