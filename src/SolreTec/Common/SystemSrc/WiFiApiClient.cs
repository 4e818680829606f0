/*
 * Singleton client for a Wi-Fi management HTTP API at a fixed base URL. It exposes scan, connect,
 * WPS, disconnect, status, check and ping calls as observables built on RestApiService. The
 * serializable classes below mirror the JSON exchanged. JsonUtility matches their public fields by
 * name, so renaming a field changes what is read or sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using org.ElvoMex.Core.Service;
using SolreTec.Common.Tools.Attributes;

namespace SolreTec.Common.SystemSrc
{
    public class WiFiApiClient : MonoBehaviour
    {
        private const string BaseUrl = "http://127.0.0.1:8081/api/v1";
        public static WiFiApiClient Instance { get; private set; }
        private RestApiService _restApiService;

        private void Awake()
        {
            // The first instance creates the service. Any later instance destroys its own game
            // object, so calls should go through Instance.
            if (Instance == null)
            {
                Instance = this;
                _restApiService = new RestApiService(BaseUrl, new Dictionary<string, string>()
                {
                    {"Content-Type", "application/json"},
                });
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Clears the reference only when the registered instance is destroyed, so destroying a
            // duplicate leaves the original in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public IObservable<List<WiFiNetwork>> ScanWiFiNetworks()
        {
            return _restApiService.Get("/wifi/scan").Select(res =>
            {
                // An empty body yields an empty list instead of a parse error.
                if (string.IsNullOrEmpty(res))
                {
                    return new List<WiFiNetwork>();
                }

                // JsonUtility cannot read a top-level array, so the body is wrapped into an
                // object. For example, [{"SSID":"a"}] becomes {"Array":[{"SSID":"a"}]}, whose
                // single field maps to WiFiNetworkList.Array.
                var networkList = JsonUtility.FromJson<WiFiNetworkList>("{\"Array\":" + res + "}");
                return networkList.Array.ToList();
            });
        }

        public IObservable<string> ConnectToWiFi(WiFiConnectRequest connectRequest)
        {
            // Sends the SSID and password as a JSON body and returns the response text unparsed.
            return _restApiService.Post("/wifi/connect", JsonUtility.ToJson(connectRequest));
        }


        public IObservable<NetConnectResponse> ConnectViaWps()
        {
            return _restApiService.Get<NetConnectResponse>("/wifi/wps");
        }

        public IObservable<NetConnectResponse> Disconnect()
        {
            return _restApiService.Get<NetConnectResponse>("/wifi/disconnect");
        }

        public IObservable<WiFiConnection> GetCurrentConnection()
        {
            return _restApiService.Get<WiFiConnection>("/wifi/");
        }

        public IObservable<NetConnectResponse> CheckConnection()
        {
            return _restApiService.Get<NetConnectResponse>("/check");
        }

        public IObservable<NetConnectResponse> Ping()
        {
            return _restApiService.Get<NetConnectResponse>("/ping");
        }
    }

    [System.Serializable]
    public class WiFiNetwork
    {
        public string SSID;
        public int SignalStrength;
        public string Security;
        public string BSSID;
        public bool Connected;
    }

    [System.Serializable]
    public class WiFiNetworkList
    {
        public WiFiNetwork[] Array;
    }

    [System.Serializable]
    public class WiFiConnection
    {
        /// <summary>
        /// These names are lower-case, unlike those in WiFiNetwork, so the JSON keys must be
        /// lower-case for these fields to be filled.
        /// </summary>
        public string ssid;
        public int signalStrength;
        public string ipAddress;
        public string macAddress;
    }

    [System.Serializable]
    public class WiFiConnectRequest
    {
        public string ssid;
        public string password;
        
        public WiFiConnectRequest(string ssid, string password)
        {
            this.ssid = ssid;
            this.password = password;
        }
    }


    [System.Serializable]
    public class NetConnectResponse
    {
        public string status;
        public string message;
    }
}
