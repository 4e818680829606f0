/*
 * Checks request/response pairing over a real loopback TCP connection. The constructor starts a
 * listener and connects the client to it. The test queues three requests before anything is
 * served, then flushes the client in a loop while Serve, on a worker thread, reads them, answers
 * them in reverse order and pushes one response with no Trx. Each reply echoes the length of its
 * request's Version string, so the test can see which reply reached which subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using log4net;
using org.ElvoMex.Tools.Internal;
using UniRx;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace Games.Tests
{
    public class TransportTests : IDisposable
    {
        /// <summary>
        /// Gives the requester base the Trx accessors for both message types; the test asserts that
        /// replies reach the subscriber of the request with the same Trx.
        /// </summary>
        private class Client : AxTcpClientRequester<PClientRequest, PClientResponse>
        {
            protected override AxTcpClientRequestCollection<PClientRequest, PClientResponse> CreateRequestCollection() =>
                new() { trxRequest = r => r.Trx, trxResponse = r => r.Trx };
            protected override ByteString GetTrx(PClientResponse response) => response.Trx;
            protected override ByteString GetTrx(PClientRequest request) => request.Trx;
            protected override void SetTrx(PClientRequest request, ByteString trx) => request.Trx = trx;
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which the constructor reads back from LocalEndpoint
        /// for the client's config.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly Client _client = new();

        public TransportTests()
        {
            _listener.Start();
            // CompressionFromSize is 100, the same limit Serve compares Version lengths against
            // when it writes replies.
            _client.Init(new TcpConfig { Host = "127.0.0.1", Port = ((IPEndPoint)_listener.LocalEndpoint).Port, Compression = true, CompressionFromSize = 100 },
                LogManager.GetLogger("test"));
            _client.TcpTransport.Connect();
        }

        /// <summary>Reads n framed requests, then answers them in reverse order and pushes one unpaired response.</summary>
        private List<PClientRequest> Serve(int n)
        {
            using var stream = _listener.AcceptTcpClient().GetStream();
            var requests = Enumerable.Range(0, n).Select(_ => PClientRequest.Parser.ParseFrom(TcpFraming.Read(stream))).ToList();
            // Answering in reverse makes arrival order differ from send order, so only Trx can
            // match a reply to its request.
            foreach (var req in Enumerable.Reverse(requests))
                TcpFraming.Write(stream, new PClientResponse { Trx = req.Trx, StatusDescription = req.Auth.Version.Length.ToString() }.ToByteArray(), req.Auth.Version.Length > 100);
            TcpFraming.Write(stream, new PClientResponse { StatusDescription = "push" }.ToByteArray(), false);
            // Keeps the connection open for half a second before the stream is disposed, so the
            // client has time to read the replies and the push.
            Thread.Sleep(500);
            return requests;
        }

        [Fact]
        public void ResponsesPairWithTheirRequestsByTrxAndUnpairedOnesArePushed()
        {
            var pushed = new ManualResetEventSlim();
            _client.OnReceiveEvent = r => { if (r.StatusDescription == "push") pushed.Set(); };
            var sizes = new[] { 1, 500, 20 };
            var replies = new string[sizes.Length];
            var answered = new CountdownEvent(sizes.Length);
            for (var i = 0; i < sizes.Length; i++)
            {
                // A per-iteration copy, because a lambda capturing i would see its final value, 3.
                var index = i;
                _client.ObservableSend(new PClientRequest { Auth = new PAuth { Version = new string('v', sizes[i]) } })
                    .Subscribe(r => { replies[index] = r.StatusDescription; answered.Signal(); });
            }

            var server = System.Threading.Tasks.Task.Run(() => Serve(sizes.Length));
            // Flushes up to 50 times, 100 ms apart (about 5 s), and stops as soon as Serve has
            // returned.
            for (var i = 0; i < 50 && !server.IsCompleted; i++)
            {
                _client.Flush();
                Thread.Sleep(100);
            }

            var received = server.Result;
            // Three distinct Trx values show that each request got its own.
            Assert.Equal(sizes.Length, received.Select(r => r.Trx).Distinct().Count());
            Assert.Equal(sizes, received.Select(r => r.Auth.Version.Length));
            Assert.True(answered.Wait(5000));
            // Replies are stored by send index, so a correct pairing yields "1", "500", "20" even
            // though they arrived in reverse.
            Assert.Equal(sizes.Select(s => s.ToString()), replies);
            Assert.True(pushed.Wait(5000));
        }

        public void Dispose()
        {
            _client.TcpTransport.Disconnect();
            _listener.Stop();
        }
    }
}
