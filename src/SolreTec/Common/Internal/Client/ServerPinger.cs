/*
 * Picks a server address for a URL type. Start resolves the IPs of the configured connections and,
 * when load is set, puts the saved best IP first; CheckServerOrSelect then tests the addresses one
 * by one with a TCP connect followed by three timed ping requests, which are averaged. It stops at
 * the first address faster than Cfg.PingGood; otherwise SetGoodPingServer takes the lowest nonzero
 * ping or the first address, saves it to a file and passes it to the finish callback. The current
 * client, the address list and the subscriptions are shared by these callbacks, and
 * PingConnectingMessage in the global model is true while the check runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;
using Ping = UnityEngine.Ping;

namespace SolreTec.Common.Internal.Client
{
    public class ServerPinger
    {
        private Action<ServerAddressData> _finish;
        private ITcpClient<PClientRequest, PClientResponse> _client;
        private UrlType _urlType;
        private readonly ILog _log = LogManager.GetLogger("PING_CHECKER");
        private IpResolveGetter _ipResolveGetter;
        private IDisposable _flusher;
        private IDisposable _tcpConnector;
        private IDisposable _pinger;
        private List<ServerAddressData> _checkingConnection;

        /// <summary>
        /// Static, so it outlives a pinger instance; it is set to each resolved list.
        /// </summary>
        private static List<ServerAddressData> _lastConnections;
        private string PathSave => DataSaver.CombineEndPoint(Cfg.PathInfoFolder, "address_best_connection.txt");
        
        public void Start(UrlType urlType, Action<ServerAddressData> finish, bool load) {
            Settings.GlobalModel.Set("PingConnectingMessage", true);
            _finish = finish;
            _urlType = urlType;
            _ipResolveGetter = new IpResolveGetter();
            var connections = Cfg.AvailableConnections[_urlType];
            _log.Info($"Ping checker enable");
            // Error path: the first configured connection is only logged. The saved file is
            // deleted, and SetGoodPingServer finishes without saving, passing null unless the
            // address list already holds entries.
            Action problemAction = () => {
                var defaultConnection = connections.First();
                _log.Error($"Ping error. Select default address == {defaultConnection.AddressTcp}");
                RemoveSavingData();
                SetGoodPingServer(null, true);
            };

            _ipResolveGetter.SelectIps(connections, new List<ServerAddressData>())
                .ObserveOnMainThread().Subscribe(res =>
                {
                    try {
                        _checkingConnection = res ?? new List<ServerAddressData>();
                        _lastConnections = _checkingConnection;
                        // The saved entry is used only if it had a nonzero ping and its IP was
                        // resolved again. It replaces the resolved entry at the front, so it is
                        // tested first.
                        if (load) {
                            ServerAddressData lastBestIp = LoadIp();
                            if (lastBestIp != null && lastBestIp.Ping != 0 &&
                                _checkingConnection.Any(connect => connect.Ip == lastBestIp.Ip)) {
                                _log.Info($"Load last bets ip = {lastBestIp}");
                                _checkingConnection = _checkingConnection.Where(connect => connect.Ip != lastBestIp.Ip)
                                    .ToList();
                                _checkingConnection.Insert(0, lastBestIp);
                            }
                        }

                        if (_checkingConnection.Count == 0) {
                            if (_lastConnections != null && _lastConnections.Count > 0) {
                                _checkingConnection = _lastConnections;
                            }
                            else {
                                _log.Error($"dns resolver give 0 ips");
                                problemAction?.Invoke();
                                return;
                            }
                        }
                    }
                    catch (System.Exception e) {
                        _log.Error(e);
                        problemAction?.Invoke();
                        return;
                    }

                    _log.Info($"Start Ping checking...\n{string.Join("\n", _checkingConnection.Select(s=>$"{s.Address}[{s.Ip}]"))}");
                    // The index starts at -1 so that the first step advances to 0 and tests the
                    // first address.
                    CheckServerOrSelect(-1);
                }, err => {
                    _log.Error(err);
                    problemAction?.Invoke();
                    return;
                });

            // Flushes whichever client is current every 100 ms until Disconnect disposes the
            // subscription.
            _flusher = Observable.Interval(TimeSpan.FromMilliseconds(100)).Subscribe(_ => {
                _client?.Flush();
            });
        }

        private ServerAddressData LoadIp() {
            if (!DataSaver.IsExists(PathSave)) {
                return null;
            }

            return DataSaver.Load<ServerAddressData>(PathSave);
        }

        private void SaveIp(ServerAddressData data) {
            DataSaver.Save(data, PathSave);
        }

        private void RemoveSavingData() {
            DataSaver.Remove(PathSave);
        }

        /// <summary>
        /// Stops checking without invoking the finish callback.
        /// </summary>
        public void Dispose() {
            Settings.GlobalModel.Set("PingConnectingMessage", false);
            Disconnect();
        }

        /// <summary>
        /// Called with the index just tested. Example with Cfg.PingGood 100 and pings 0, 150, 80:
        /// index 0 failed and index 1 is too slow, so the 80 ms address at index 2 is taken at
        /// once. After the last address, SetGoodPingServer picks among all of them.
        /// </summary>
        private void CheckServerOrSelect(int addressCheckIndex) {
            if (addressCheckIndex >= 0 && _checkingConnection[addressCheckIndex].Ping > 0 &&
                _checkingConnection[addressCheckIndex].Ping < Cfg.PingGood) {
                SetGoodPingServer(_checkingConnection[addressCheckIndex]);
                return;
            }

            addressCheckIndex++;
            if (addressCheckIndex < _checkingConnection.Count) {
                GetPingRequest(_checkingConnection[addressCheckIndex], addressCheckIndex, CheckServerOrSelect, false);
                return;
            }

            SetGoodPingServer(null);
        }

        /// <summary>
        /// Runs on a background thread: drops the previous client, connects a new one to the IP and
        /// port, waits one second and fails if it is not connected, all within a 1.5 s timeout. On
        /// failure the address gets ping 0 and checking moves on. CheckServerOrSelect passes
        /// fastPing false, so protocol pings follow a successful connect.
        /// </summary>
        private void GetPingRequest(ServerAddressData connect, int index, Action<int> callback, bool fastPing) {
            _log.Debug($"Pinging [{connect.Address}:{connect.Port}]...");
            _tcpConnector = Observable
                .Start(() => {
                    try {
                        _client?.TcpTransport.Disconnect();
                        _client = new GameTcpClient();
                        _client.Init(new TcpConfig() {
                            Host = connect.Ip,
                            Port = connect.Port,
                        }, _log);
                        _client.TcpTransport.Connect();
                        Observable.Timer(TimeSpan.FromMilliseconds(1000)).Wait();
                        if (!_client.TcpTransport.Connected) {
                            throw new TimeoutException("Not Connected");
                        }
                    }
                    catch (Exception e) {
                        _log.Error($"client start error {e}");
                        throw;
                    }
                })
                .Timeout(TimeSpan.FromMilliseconds(1500))
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    if (fastPing) {
                        GetFastPingAction(connect, index, callback, FastPing);
                    }
                    else {
                        GetServerPingAction(connect, index, callback);
                    }
                }, error => {
                    _client.TcpTransport.Disconnect();
                    _log.Error($"Ping error [{connect.Address}:{connect.Port}], {error}");
                    SetPing(connect, 0);
                    callback?.Invoke(index);
                });
        }

        /// <summary>
        /// One PingResult is passed through the recursive calls, so three answers are averaged: 40,
        /// 60 and 50 ms give 150 / 3 = 50. Each sample is the current time minus the file time in
        /// the reply's Ping.Time. An error or a 2 s timeout on any request, including a reply with
        /// no Ping, sets ping 0 for the whole address.
        /// </summary>
        private void GetServerPingAction(ServerAddressData connect, int index, Action<int> callback, PingResult pingResult = null) {
            if (pingResult == null) pingResult = new PingResult();
            
            _pinger = _client.ObservableSend(GetPingRequest())
                .Select(res => {
                    if (res.Ping == null) {
                        throw new TcpException("Response ping is Null");
                    }

                    return res;
                })
                .Timeout(TimeSpan.FromMilliseconds(2000))
                .ObserveOnMainThread().Subscribe(res => {
                    pingResult.SumPing += (long)(DateTime.Now - DateTime.FromFileTime((long)res.Ping.Time)).TotalMilliseconds;
                    pingResult.CountSuccess++;
                    _log.Info($"ping[{pingResult.CountSuccess}] {pingResult.SumPing / pingResult.CountSuccess}");
                    if (pingResult.CountSuccess >= 3) {
                        SetPing(connect, (int)(pingResult.SumPing / pingResult.CountSuccess));
                        callback?.Invoke(index);
                    }
                    else {
                        GetServerPingAction(connect, index, callback, pingResult);
                    }
                }, err => {
                    _log.Error(err);
                    SetPing(connect, 0);
                    callback?.Invoke(index);
                });
        }

        /// <summary>
        /// Runs three FastPing attempts in turn on one PingResult within 7 s. It stores the average
        /// of the successful attempts, or 0 if none succeeded.
        /// </summary>
        private void GetFastPingAction(ServerAddressData connect, int index, Action<int> callback, Func<ServerAddressData, PingResult, IObservable<PingResult>> func) {
            _pinger =  FastPing(connect, new PingResult())
                .ContinueWith(res => FastPing(connect, res))
                .ContinueWith(res => FastPing(connect, res))
                .Timeout(TimeSpan.FromMilliseconds(7000))
                .ObserveOnMainThread()
                .Subscribe(res => {
                    if (res.CountSuccess < 1) {
                        SetPing(connect, 0);
                    }
                    else {
                        SetPing(connect, (int) (res.SumPing / res.CountSuccess));
                    }

                    callback?.Invoke(index);
                }, err => {
                    _log.Error(err);
                    SetPing(connect, 0);
                    callback?.Invoke(index);
                });
        }

        /// <summary>
        /// Polls a Unity Ping each frame, and only positive times count as successes. After 2 s of
        /// game time without an answer it emits the result unchanged, so one lost ping does not
        /// fail the chain.
        /// </summary>
        private IObservable<PingResult> FastPing(ServerAddressData address, PingResult pingResult) {
            _log.Info("Start ping [" + address.Address + "][" + address.Ip + "]");
            return Observable.Create<PingResult>(observer =>
            {
                Ping ping = new Ping(address.Ip);
                var startTime = Time.time;
                return Observable.EveryUpdate().Subscribe(_ => {
                    if (ping.isDone) {
                        _log.Info($"Ping result [{address.Address}][{address.Ip}] = {ping.time}");
                        if (ping.time > 0) {
                            pingResult.SumPing += ping.time;
                            pingResult.CountSuccess++;
                        }

                        observer.OnNext(pingResult);
                        observer.OnCompleted();
                    }
                    else if (Time.time - startTime > 2) {
                        observer.OnNext(pingResult);
                        observer.OnCompleted();
                    }
                });
            });
        }

        /// <summary>
        /// Each request gets a fresh GUID transaction id and carries the current local time as a
        /// file time in Ping.Time.
        /// </summary>
        private PClientRequest GetPingRequest() {
            return new PClientRequest {
                Trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray()),
                Token = GameClient.Instance.Token,
                Auth = GameClient.Instance.GetDefaultAuth(),
                Ping = new PPing {
                    Time = (ulong)DateTime.Now.ToFileTime()
                }
            };
        }

        /// <summary>
        /// When no address is given, the lowest nonzero ping wins, e.g. pings 0, 120, 90 pick 90.
        /// If all pings are 0, the saved file is deleted and the first address is used. The client
        /// is disconnected before the result is saved and handed to the finish callback.
        /// </summary>
        private void SetGoodPingServer(ServerAddressData selectingData, bool notSave = false) {
            _log.Info("Ping Complete");
            var bestAddress = selectingData;
            if (bestAddress == null && _checkingConnection != null && _checkingConnection.Count >= 1) {
                if (_checkingConnection.Any(s => s.Ping > 0)) {
                    bestAddress = _checkingConnection.Where(s => s.Ping != 0)
                        .OrderBy(s => s.Ping).First();
                }
                else {
                    _log.Debug("All ips have problem with ping");
                    RemoveSavingData();
                    bestAddress = _checkingConnection.First();
                }
            }

            Disconnect();
            if (bestAddress != null) {
                _log.Info($"Select [{bestAddress.Address}][{bestAddress.Ip}][{bestAddress.Ping}ms]");
                if (!notSave) {
                    SaveIp(bestAddress);
                }
            }
            else {
                RemoveSavingData();
            }

            Settings.GlobalModel.Set("PingConnectingMessage", false);
            _finish?.Invoke(bestAddress);
        }

        private void Disconnect() {
            // The receive handler is cleared first so that a late reply is not handled after the
            // disconnect.
            if (_client != null) {
                _client.OnReceiveEvent = null;
            }

            _client?.TcpTransport.Disconnect();
            _client = null;
            _flusher?.Dispose();
            _tcpConnector?.Dispose();
            _pinger?.Dispose();
        }

        /// <summary>
        /// A ping of 0 marks a failed address, which selection skips.
        /// </summary>
        private void SetPing(ServerAddressData data, long ping) {
            _log.Info($"{data.Ip} ping={ping}");
            data.Ping = ping;
        }

        /// <summary>
        /// Running total and count of successful pings for one address.
        /// </summary>
        private class PingResult
        {
            public long SumPing {get; set;}
            public int CountSuccess {get; set;}

            public override string ToString()
            {
                return $"{nameof(SumPing)}: {SumPing}, {nameof(CountSuccess)}: {CountSuccess}";
            }
        }
    }
}
