using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.LocalServer
{
    /// <summary>
    /// Stands in for the game server: its state and rules, behind the demo play (GameTcpClientLocal) and the TCP
    /// stand-in (stubs/GameServer) alike. State is kept per device (token): a PIN until it is paired, a balance
    /// per seat and the one connection it subscribed with. Every call and timer runs under one lock.
    /// </summary>
    public class LocalGameServer
    {
        public const int Seats = 8;
        public const ulong StartBalance = 100000;
        const string Currency = "EUR";

        /// <summary>
        /// Server flags by the key the client reads (maintenance, block_device, license_key, disclaimer_age,
        /// home_play_qr_block); sent with the fruit info.
        /// </summary>
        public readonly Dictionary<string, string> Flags = new();
        public string Rtp = "96";

        internal readonly object Lock = new();
        internal readonly Random Random = new();
        readonly bool _pairAll;
        readonly Dictionary<ByteString, Device> _devices = new();

        public LocalGameServer(bool pairAll)
        {
            _pairAll = pairAll;
        }

        public Connection Connect(Action<PClientResponse> push) => new(this, push);

        /// <summary>
        /// Pairs the unpaired device showing this PIN; false when none does.
        /// </summary>
        public bool Pair(string pin)
        {
            lock (Lock)
            {
                var device = _devices.Values.FirstOrDefault(d => d.Pin == pin);
                if (device == null)
                    return false;
                device.Pin = null;
                return true;
            }
        }

        /// <summary>
        /// One line per device: token, PIN or paired, connected, balances.
        /// </summary>
        public IEnumerable<string> Describe()
        {
            lock (Lock)
                return _devices.Values.Select(d =>
                    $"{Convert.ToHexString(d.Token.Span)} {(d.Pin == null ? "paired" : "PIN " + d.Pin)} " +
                    $"{(d.Connection == null ? "offline" : "online")} balances {string.Join(" ", d.Balances)}").ToList();
        }

        PClientResponse Handle(Connection connection, PClientRequest request)
        {
            lock (Lock)
            {
                var response = new PClientResponse { Trx = request.Trx };
                if (request.Ping != null)
                    response.Ping = new PPing { Time = request.Ping.Time };
                if (request.Token.IsEmpty)
                    return Error(response, "No token");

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
                AddBalances(device, response);
                return response;
            }
        }

        PResult Subscribe(Connection connection, Device device, PConnection block)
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
            lock (Lock)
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
                pin = Random.Next(100000, 1000000).ToString();
            while (_devices.Values.Any(d => d.Pin == pin));
            return pin;
        }

        internal static void AddBalances(Device device, PClientResponse response)
        {
            for (var seat = 1; seat <= Seats; seat++)
                response.Balances.Add(new PBalance { Place = (uint)seat, Currency = Currency, Value = device.Balances[seat] });
        }

        static PClientResponse Error(PClientResponse response, string description)
        {
            response.Status = PStatus.AnyErrors;
            response.StatusDescription = description;
            return response;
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
