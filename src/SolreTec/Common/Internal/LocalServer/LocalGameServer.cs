using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Google.Protobuf;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.LocalServer
{
    /// <summary>
    /// Stands in for the game server: its state and rules, behind the demo play (GameTcpClientLocal) and the TCP
    /// stand-in (stubs/GameServer) alike. State is kept per device (token): a PIN until it is paired, a balance
    /// per seat, its bets and the one connection it subscribed with; the pilot rounds are shared by all. Every
    /// request and timer tick runs under one lock; pushes are sent after it.
    /// </summary>
    public partial class LocalGameServer
    {
        public const int Seats = 8;
        /// <summary>
        /// Money is counted in hundredths, as ValueFormat shows it.
        /// </summary>
        public const ulong StartBalance = 100000;
        const string Currency = "EUR";

        /// <summary>
        /// The flags by their model names, to the keys the client reads (StellarConfig).
        /// </summary>
        static readonly Dictionary<string, string> FlagKeys = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Maintenance"] = "maintenance", ["BlockDevice"] = "block_device", ["LicenseKey"] = "license_key",
            ["DisclaimerOn"] = "disclaimer_age", ["HomePlayQrBlock"] = "home_play_qr_block"
        };

        readonly object _lock = new();
        readonly Random _random = new();
        readonly bool _pairAll;
        readonly Dictionary<ByteString, Device> _devices = new();
        readonly Dictionary<string, string> _flags = new();
        string _rtp = "96";
        readonly Timer _timer;

        /// <summary>
        /// With pairAll a new device is paired at once; otherwise it shows a PIN until Pair gets it.
        /// </summary>
        public LocalGameServer(bool pairAll)
        {
            _pairAll = pairAll;
            NewRound();
            _timer = new Timer(_ => Tick(), null, TickTime, TickTime);
        }

        public Connection Connect(Action<PClientResponse> push) => new(this, push);

        /// <summary>
        /// Pairs the unpaired device showing this PIN; false when none does.
        /// </summary>
        public bool Pair(string pin)
        {
            lock (_lock)
            {
                var device = _devices.Values.FirstOrDefault(d => d.Pin == pin);
                if (device != null)
                    device.Pin = null;
                return device != null;
            }
        }

        /// <summary>
        /// Sets a flag by its model name (Maintenance, BlockDevice, LicenseKey, DisclaimerOn, HomePlayQrBlock, RTP)
        /// or its key; a null value clears it. The fruit info goes to every fruit connection at once. False for an
        /// unknown name.
        /// </summary>
        public bool SetFlag(string name, string value)
        {
            List<(Connection, PClientResponse)> pushes;
            lock (_lock)
            {
                if (name.Equals("RTP", StringComparison.OrdinalIgnoreCase))
                    _rtp = value ?? "";
                else if (!FlagKeys.TryGetValue(name, out var key) && !FlagKeys.ContainsValue(key = name.ToLower()))
                    return false;
                else if (value == null)
                    _flags.Remove(key);
                else
                    _flags[key] = value;
                pushes = Subscribed(PModule.PGamesFruitSlot, _ => new PClientResponse
                {
                    InstantFruitSlot = new PInstantFruitSlotGameResponse { Status = PInstantFruitSlotsStatus.PInstantFruitSlotStatusOk, Info = FruitInfo() }
                });
            }
            Send(pushes);
            return true;
        }

        /// <summary>
        /// The round, the flags and one line per device: token, PIN or paired, online, balances by seat.
        /// </summary>
        public string Describe()
        {
            lock (_lock)
                return string.Join("\n", _devices.Values.Select(d => $"{Convert.ToHexString(d.Token.Span)} {(d.Pin == null ? "paired" : "PIN " + d.Pin)} " +
                                                                         $"{(d.Connection == null ? "offline" : "online")} balances {string.Join(" ", d.Balances.Skip(1))}")
                    .Prepend($"flags RTP={_rtp} {string.Join(" ", _flags.Select(f => $"{f.Key}={f.Value}"))}")
                    .Prepend($"round {_state.Id} {_state.GameState} x{_state.Value / 100.0:0.00} history {string.Join(" ", _history)}"));
        }

        PClientResponse Handle(Connection connection, PClientRequest request)
        {
            lock (_lock)
            {
                var response = new PClientResponse { Trx = request.Trx };
                if (request.Ping != null)
                    response.Ping = new PPing { Time = request.Ping.Time };
                if (request.Token.IsEmpty)
                {
                    response.Status = PStatus.AnyErrors;
                    response.StatusDescription = "No token";
                    return response;
                }

                if (!_devices.TryGetValue(request.Token, out var device))
                    _devices[request.Token] = device = new Device(request.Token, _pairAll ? null : NewPin());
                if (request.Connection != null)
                {
                    var result = Subscribe(connection, device, request.Connection);
                    response.Connection = new PConnection { Type = request.Connection.Type, Modules = { request.Connection.Modules }, Result = result };
                    if (result != PResult.Success)
                        return response;
                }

                if (device.Pin != null)
                    response.Device = new PDevice { Pin = new PDevicePin { Pin = device.Pin } };
                if (request.Pilot != null)
                    response.Pilot = HandlePilot(device, request.Pilot);
                if (request.InstantFruitSlot != null)
                    response.InstantFruitSlot = HandleFruit(device, request.InstantFruitSlot);
                if (request.Double != null)
                    response.Double = HandleDouble(device, request.Double);
                // A pilot request asks for the balances with the players' count (a take does not).
                for (var seat = 1; (request.Pilot == null || request.PlayersCount != null) && seat <= Seats; seat++)
                    response.Balances.Add(new PBalance { Place = (uint)seat, Currency = Currency, Value = device.Balances[seat] });
                return response;
            }
        }

        /// <summary>
        /// A device has one subscribed connection at a time; each subscribe adds the modules pushed to it.
        /// </summary>
        static PResult Subscribe(Connection connection, Device device, PConnection block)
        {
            if (device.Connection != null && device.Connection != connection)
                return PResult.DuplicateConnection;
            device.Connection = connection;
            connection.Device = device;
            connection.Modules.UnionWith(block.Modules);
            return PResult.Success;
        }

        void Close(Connection connection)
        {
            lock (_lock)
                if (connection.Device?.Connection == connection)
                    connection.Device.Connection = null;
        }

        /// <summary>
        /// A six-digit PIN no other unpaired device shows.
        /// </summary>
        string NewPin()
        {
            string pin;
            do
                pin = _random.Next(100000, 1000000).ToString();
            while (_devices.Values.Any(d => d.Pin == pin));
            return pin;
        }

        List<(Connection, PClientResponse)> Subscribed(PModule module, Func<Device, PClientResponse> response) =>
            _devices.Values.Where(d => d.Connection?.Modules.Contains(module) == true).Select(d => (d.Connection, response(d))).ToList();

        static void Send(List<(Connection Connection, PClientResponse Response)> pushes)
        {
            foreach (var push in pushes)
                push.Connection.Push(push.Response);
        }

        internal sealed class Device(ByteString token, string pin)
        {
            public readonly ByteString Token = token;
            /// <summary>
            /// Null once paired.
            /// </summary>
            public string Pin = pin;
            /// <summary>
            /// By seat, 1 to Seats.
            /// </summary>
            public readonly ulong[] Balances = Enumerable.Repeat(StartBalance, Seats + 1).ToArray();
            public Connection Connection;
            /// <summary>
            /// The current pilot round's bets by seat.
            /// </summary>
            public readonly Dictionary<uint, PPilotBet> PilotBets = new();
            public ulong FruitStateId = 1;
            public PInstantFruitSlotState FruitPrev;
        }

        /// <summary>
        /// One client connection: its requests, and the responses pushed to it once it has subscribed.
        /// </summary>
        public sealed class Connection
        {
            readonly LocalGameServer _server;
            readonly Action<PClientResponse> _push;
            internal Device Device;
            internal readonly HashSet<PModule> Modules = new();

            internal Connection(LocalGameServer server, Action<PClientResponse> push)
            {
                _server = server;
                _push = push;
            }

            public PClientResponse Handle(PClientRequest request) => _server.Handle(this, request);

            public void Close() => _server.Close(this);

            internal void Push(PClientResponse response) => _push(response);
        }
    }
}
