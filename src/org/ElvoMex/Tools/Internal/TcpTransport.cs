using System;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// One TCP connection speaking TcpFraming. Connect starts connecting in the background and returns at
    /// once (Connected turns true when done); frames are read on a background thread. Disconnected is raised
    /// whenever the connection closes, by Disconnect or by loss, and after a failed connect.
    /// </summary>
    public class TcpTransport
    {
        readonly TcpConfig _config;
        readonly ILog _log;
        readonly object _lock = new();
        TcpClient _client;
        volatile bool _lost;

        internal Action<byte[]> Received;
        internal Action Disconnected;

        public TcpTransport(TcpConfig config, ILog log)
        {
            _config = config;
            _log = log;
        }

        public virtual bool Connected => _client?.Connected == true;

        /// <summary>
        /// Does nothing while connected or connecting.
        /// </summary>
        public virtual void Connect()
        {
            TcpClient client;
            lock (_lock)
            {
                if (_client != null)
                    return;
                _client = client = new TcpClient { NoDelay = true };
            }

            _log.Debug($"Connecting to {_config.Host}:{_config.Port}");
            client.ConnectAsync(_config.Host, _config.Port).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    _log.Debug($"Connect to {_config.Host}:{_config.Port} failed: {task.Exception?.GetBaseException().Message}");
                    Close(client);
                    return;
                }

                _lost = false;
                _log.Info($"Connected to {_config.Host}:{_config.Port}");
                new Thread(() => Read(client)) { IsBackground = true, Name = "TcpTransport" }.Start();
            });
        }

        public void Disconnect()
        {
            _lost = false;
            Close(null);
        }

        /// <summary>
        /// Reconnects when the connection was lost (closed by the server or failed), not after Disconnect.
        /// </summary>
        public void CheckStreamLiveAndReconnect()
        {
            if (_lost)
                Connect();
        }

        internal void Send(byte[] payload)
        {
            var client = _client;
            if (client == null)
                return;
            try
            {
                var stream = client.GetStream();
                lock (stream)
                    TcpFraming.Write(stream, payload, _config.Compression && payload.Length >= _config.CompressionFromSize);
            }
            catch (Exception e)
            {
                Lose(client, e.Message);
            }
        }

        void Read(TcpClient client)
        {
            var reason = "closed by the server";
            try
            {
                var stream = client.GetStream();
                for (byte[] payload; (payload = TcpFraming.Read(stream)) != null;)
                {
                    try
                    {
                        Received?.Invoke(payload);
                    }
                    catch (Exception e)
                    {
                        _log.Error("Receive failed", e);
                    }
                }
            }
            catch (Exception e)
            {
                reason = e.Message;
            }
            Lose(client, reason);
        }

        void Lose(TcpClient client, string reason)
        {
            if (!Close(client))
                return;
            _lost = true;
            _log.Warn($"Connection to {_config.Host}:{_config.Port} lost: {reason}");
        }

        /// <summary>
        /// Closes the current connection, or only the given one if it is still current.
        /// </summary>
        bool Close(TcpClient only)
        {
            TcpClient client;
            lock (_lock)
            {
                client = _client;
                if (only != null && only != client)
                    return false;
                _client = null;
            }
            client?.Dispose();
            Disconnected?.Invoke();
            return true;
        }
    }
}
