/*
 * Keeps one long-lived Unity object that owns the connection to the game server and sends protobuf
 * requests through it. The constructor registers awake, start, update and destroy handlers plus
 * four repeating loops with the Binder base. Awake sets up the singleton, MAC check and device
 * token; Start builds either an in-process local client or a TCP client for a server address,
 * starting a ping round to pick one when none is known. Request fills in missing metadata and
 * turns failed connection results into exceptions, leaving the failed result for Update to act on.
 * Pushed responses reach the registered handler through OnResponseToMainThreading.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using ElvoMex.Tools.Utils;
using SolreTec.Common.SystemSrc;
using SolreTec.Common.Utils;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SolreTec.Common.Internal.Client
{
  public class GameClient : Binder
  {
    [SerializeField] EGameType _gameType;
    [SerializeField] private UrlType urlType;
    [SerializeField] private bool compression = true;
    /// <summary>
    /// Used only by the remote GameTcpClient, together with the compression flag; the local client
    /// gets default settings.
    /// </summary>
    [SerializeField] private int compressionFromSize = 1000;

    [SerializeField] private bool disableDebug;
    /// <summary>
    /// Copied into the global "LocalServerEnable" setting in Awake, which CreateTcpClient reads to
    /// choose the local client.
    /// </summary>
    [SerializeField] bool _enableDebugLogicServer;
    /// <summary>
    /// A non-empty _tokenHex replaces the device key as Token; Awake then rewrites the field with
    /// the hex form of the token in use.
    /// </summary>
    [Header("Подставить токен")]

    [SerializeField] string _tokenHex;

    /// <summary>
    /// Set by the first GameClient to awake; later copies destroy their own game object.
    /// </summary>
    public static GameClient Instance { get; private set; }
    public ByteString Token { get; private set; }
    public string TokenHex => Token.ToKeyString();
    public bool Connected => _gameTcpClient?.TcpTransport?.Connected ?? false;
    public UrlType URLType => urlType;

    ILog _log = LogManager.GetLogger("Internal");
    ITcpClient<PClientRequest, PClientResponse> _gameTcpClient;
    IGameClientHandler _clientHandler;
    /// <summary>
    /// Written by Request's response pipeline when a connection result is not Success, and consumed
    /// and cleared by UpdateThis.
    /// </summary>
    PConnection _resultConnection = null;
    MacAddressChecker _macAddressChecker;
    /// <summary>
    /// Non-null while a ping round runs; UpdatePings does nothing during that time.
    /// </summary>
    ServerPinger _serverPinger;
    ServerAddressData _currentDataConnection;

    public GameClient()
    {
      AddAwake(AwakeThis);
      AddStart(StartThis);
      AddUpdate(UpdateThis);
      AddDestroy(DestroyThis);
      // Each loop body does nothing while _gameTcpClient is null, which is the case during a ping
      // round.
      AddLoop(Connect, 0.5f);
      AddLoop(Flush, 0.05f);
      AddLoop(CheckConnectionAndReconnect, 0.2f);
      AddLoop(Ping, 1f);
    }

    void AwakeThis()
    {
      if (Instance == null)
      {
        Instance = this;
        DontDestroyOnLoad(this);
        Cfg.ForceDebugDisable = disableDebug;
        _log = LogManager.GetLogger("Internal");
        // Must run before the token line: a failed adapter check removes the device key, so
        // GetOrGenerateDeviceKey below produces a new one.
        InitMacAddressChecker();
        InitGame();
        Token = ByteString.CopyFrom(!string.IsNullOrEmpty(_tokenHex) ? KeyUtils.StringToByteArray(_tokenHex) : KeyUtils.GetOrGenerateDeviceKey());
        _tokenHex = Token.ToKeyString();
        Log.Info($"Device key = [{_tokenHex}] [{Cfg.GetCorrectVersion()}]");
        Settings.GlobalModel.Set("LocalServerEnable", _enableDebugLogicServer);
        // Toggling the local-server setting rebuilds the client through Reconnect.
        Settings.GlobalModel.EventManager.Bind("OnLocalServerEnableChanged", Reconnect);
        GameUtils.SetTokenDeviceKey();
      }
      else
      {
        // A duplicate removes itself, leaving the existing Instance and its connection untouched.
        Destroy(gameObject);
      }
    }

    void StartThis()
    {
      // In remote mode with no server chosen yet, this starts a ping round instead of a
      // connection.
      CreateTcpClient();
    }

    void UpdateThis()
    {
      // The scene switch happens here, in Update; Request only records the failed result. Any
      // non-Success result opens the "Disconnect" scene once, unless it is already active.
      if (_resultConnection != null)
      {
        if (_resultConnection.Result != PResult.Success)
        {
          if (SceneManager.GetActiveScene().name != "Disconnect")
          {
            Settings.Invoke("OnDisconnect");
            SceneLogger.ChangeScene("Disconnect");
          }
        }
        _resultConnection = null;
      }
    }

    void DestroyThis()
    {
      if (Instance == this)
      {
        Settings.GlobalModel.EventManager.UnBind("OnLocalServerEnableChanged", Reconnect);
        _log.Debug("Destroy GameClient");
        Instance = null;
        _gameTcpClient?.TcpTransport.Disconnect();
      }
    }

    void Connect()
    {
      if (Connected)
        return;

      _gameTcpClient?.TcpTransport.Connect();
    }

    void Flush()
    {
      _gameTcpClient?.Flush();
    }

    void CheckConnectionAndReconnect()
    {
      _gameTcpClient?.TcpTransport.CheckStreamLiveAndReconnect();
    }

    public void Reconnect()
    {
      // The new client follows the current "LocalServerEnable" value; in remote mode it reuses
      // _currentDataConnection, or starts a ping round when none is set.
      _gameTcpClient?.TcpTransport.Disconnect();
      CreateTcpClient();
    }

    public void RegisterHandler(IGameClientHandler handler)
    {
      _clientHandler = handler;
    }

    public IObservable<PClientResponse> RequestReconnect()
    {
      // RegisterHandler must have been called first, otherwise _clientHandler is null.
      return _clientHandler.RequestReconnect();
    }

    public IObservable<PClientResponse> RequestPin()
    {
      return _clientHandler.RequestPin();
    }

    public IObservable<PClientResponse> Request(PClientRequest req, ByteString trx = null, bool addConnection = true)
    {
      // The trx argument is used only when the request has no Trx of its own.
      req = InsertMetaDataToRequest(req, trx);

      if (addConnection)
      {
        // With addConnection false and no Connection on the request, MAC addresses are not
        // attached below.
        req.Connection ??= new PConnection { Type = PRequestType.Subscribe, Modules = { PModule.PGamesPilot } };
      }

      if (req.Connection != null)
      {
        // req.Auth is non-null here because InsertMetaDataToRequest filled it.
        var macs = _macAddressChecker.GetMacAddresses();
        // A null list adds nothing and reaches the log line.
        if (macs != null)
          req.Auth.MacAddresses.AddRange(macs);
        if (macs == null || macs.Count == 0)
          _log.Error("macs == null || macs.Count == 0");
      }

      // A Referrer of 0 counts as unset and takes the stored "ReferrerId".
      if (req.Referrer == 0)
        req.Referrer = Settings.GlobalModel.GetLong("ReferrerId");

      // Without a client, for example while pings are running, the request fails as disconnected.
      var response = _gameTcpClient?.ObservableSend(req) ?? Observable.Throw<PClientResponse>(new DisconnectException());
      
      return response.Select(res =>
      {
        LogResponse(res);

        // A failed connection is both stored for UpdateThis and raised as an error to the
        // subscriber.
        if (res.Connection != null && res.Connection.Result != PResult.Success)
        {
          Log.Error("Connection problem: " + res.Connection.Result);
          _resultConnection = res.Connection;
          throw new ConnectionException(res.Connection.Result);
        }

        // Only PStatus.AnyErrors becomes an exception; any other status passes the response
        // through.
        if (res.Status == PStatus.AnyErrors)
        {
          throw new GameTcpException<PStatus>(res.Status, res.StatusDescription);
        }

        return res;
      });
    }

    /// <summary>
    /// Starts a new ping round when no server is selected, the selected server's ping is 0, or
    /// either flag is set; for example, a selected server with ping 35 and both flags false is
    /// kept. The current client is dropped first, so the loops stay idle until SelectBestServerData
    /// builds a new one.
    /// </summary>
    public void UpdatePings(bool loadBestData = false, bool force = false)
    {
      if (_serverPinger != null)
        return;
      if (_currentDataConnection == null || _currentDataConnection.Ping == 0 || loadBestData || force)
      {
        _gameTcpClient?.TcpTransport.Disconnect();
        _gameTcpClient = null;
        _currentDataConnection = null;
        _serverPinger = new ServerPinger();
        _serverPinger.Start(URLType, SelectBestServerData, loadBestData);
      }
    }

    /// <summary>
    /// Caps the reported count at MaxPlayerCount, e.g. 120 players with a maximum of 100 reports
    /// 100.
    /// </summary>
    public PPlayersCount GetPlayerCount()
      => new()
      {
        PlayerCount = (uint)Math.Min(Model.GetInt("PlayersCount"), Model.GetInt("MaxPlayerCount"))
      };

    void InitMacAddressChecker()
    {
      _macAddressChecker = new MacAddressChecker();
      _macAddressChecker.Init();

      // When no current adapter matches a saved one, the device key is dropped; the current list
      // is then saved as the new reference.
      if (!_macAddressChecker.CheckAdapters())
      {
        KeyUtils.RemoveDeviceKey();
      }

      _macAddressChecker.Save();
    }

    void InitGame()
    {
      CommonUtils.CurrentSelectedGame = Cfg.GameCfg.GameType;
    }

    void CreateTcpClient()
    {
      const string key = "LocalServerEnable";
      if (Settings.GlobalModel.GetBool(key))
      {
        Log.Info("START DEMO PLAY");
        // Local mode needs no ping round, so any running pinger is disposed and its result
        // discarded.
        Settings.GlobalModel.Set("PingConnectingMessage", false);
        _gameTcpClient = new SolreTec.Common.Internal.LocalServer.GameTcpClientLocal();
        _gameTcpClient.Init(new(), _log);
        _gameTcpClient.OnReceiveEvent = OnResponseToMainThreading;
        _serverPinger?.Dispose();
        _serverPinger = null;
      }
      else
      {
        InitTcpClient(_currentDataConnection);
      }
    }

    void InitTcpClient(ServerAddressData connection)
    {
      // A null address starts a ping round with loadBestData set; SelectBestServerData later calls
      // back into this method with the chosen address.
      if (connection == null)
      {
        UpdatePings(true);
        return;
      }
      Settings.GlobalModel.Set("PingConnectingMessage", false);
      _log.Debug($"Init gameTcpClient {connection.Ip}:{connection.Port}");
      _currentDataConnection = connection;
      _gameTcpClient = new GameTcpClient();
      _gameTcpClient.OnReceiveEvent = OnResponseToMainThreading;
      _gameTcpClient.Init(new() { Compression = compression, CompressionFromSize = compressionFromSize, Host = connection.Ip, Port = connection.Port }, _log);
    }

    void SelectBestServerData(ServerAddressData address)
    {
      _serverPinger?.Dispose();
      _serverPinger = null;
      // With no usable address, no client is created and _currentDataConnection stays null, so a
      // later CreateTcpClient or Reconnect starts a new ping round.
      if (address == null)
      {
        _log.Info("Select best address is error, pinger is not have good addresses");
        return;
      }
      _log.Info($"Best ping address {address.Ip} = {address.Ping}");
      // If local mode was switched on during the ping round, the chosen address is not used or
      // stored.
      if (Settings.GlobalModel.GetBool("LocalServerEnable") == false)
        InitTcpClient(address);
    }

    /// <summary>
    /// Only fills in missing values: a null Auth, and an empty Token or Trx, are each treated as
    /// absent.
    /// </summary>
    PClientRequest InsertMetaDataToRequest(PClientRequest request = null, ByteString trx = null)
    {
      request ??= new PClientRequest();
      request.Auth ??= GetDefaultAuth();

      if (request.Token == null || request.Token.Length == 0)
        request.Token = Token;
      if (request.Trx == null || request.Trx.Length == 0)
        request.Trx = InternalUtils.CheckAndGetTrx(trx);

      return request;
    }

    void OnResponseToMainThreading(PClientResponse res)
    {
      LogResponse(res);
      
      // ObserveOnMainThread moves delivery onto Unity's main thread; a destroyed GameClient turns
      // the push into an error instead of calling the handler, and a null handler drops it.
      Observable.Start(() => res)
        .ObserveOnMainThread()
        .Select(response =>
        {
          if (gameObject == null)
            throw new NullReferenceException("OnResponseToMainThreading gameobject is null");
          return response;
        })
        .Subscribe(response => _clientHandler?.ResponseHandle(response));
    }

    void Ping()
    {
      _ = Connected;
    } 

    /// <summary>
    /// Game types without a mapping report PClient.Unknown.
    /// </summary>
    public PAuth GetDefaultAuth()
      => new()
      {
        Version = Cfg.Version,
        ScreenSize = GetScreenSize(),
        Os = GetOS(),
        ClientId = Cfg.GameCfg.GameType switch
        {
          EGameType.Unknown => PClient.Unknown,
          EGameType.Rocket => PClient.Pilot,
          EGameType.FruitsSlot => PClient.FruitSlots,
          EGameType.MiniApps => PClient.MiniGames,
          EGameType.Mobile => PClient.Mobile,
          _ => PClient.Unknown
        }
      };

    PVector2 GetScreenSize()
      => new()
      {
        X = Screen.width, Y = Screen.height
      };

    /// <summary>
    /// Unmapped system types report PPilotOsUnspecified.
    /// </summary>
    POS GetOS()
      => SystemUtils.GetSystemType() switch
      {
        ESystemType.N200 => POS.PPilotOsUnspecified,
        ESystemType.Undefined => POS.PPilotOsUnspecified,
        ESystemType.Win => POS.PPilotOsWindows,
        ESystemType.Lin => POS.PPilotOsLinux,
        ESystemType.Mac => POS.PPilotOsMac,
        _ => POS.PPilotOsUnspecified
      };

    void LogResponse(PClientResponse res)
    {
      // Shows "?" when the response has no pilot state.
      string stateName = res?.Pilot?.State?.Value.ToString() ?? "?";
      _log.Debug($"<color=white>[RESPONSE][bytes={res?.CalculateSize()}][kf={stateName}]</color>\n{res.ToStringAsFormattedJson()}");
    }

    void LogPing(PClientResponse res)
    {
      // Ping.Time is read as a Windows file time, in 100-nanosecond ticks; a value 1,500,000 ticks
      // before now logs "PING 150".
      Log.Error($"PING {(long)(DateTime.Now - DateTime.FromFileTime((long)res.Ping.Time)).TotalMilliseconds}");
    }
  }
}
