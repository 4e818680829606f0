using UniRx;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>
    /// Asks for the password of the chosen network and connects with it; a refusal asks again, an
    /// empty line goes back to the list.
    /// </summary>
    public class SNetConnectWifi : ANetState
    {
        private string Ssid => Model.GetString("WifiSsid");

        public override string StateName => "ConnectWifi";

        public SNetConnectWifi()
        {
            AddEnter(() => Show("app.net.password", Ssid));
        }

        protected override void OnTyped(string line)
        {
            if (line == "")
            {
                Change("SelectWifi");
                return;
            }

            Show("app.net.connecting", Ssid);
            Api.ConnectToWiFi(new WiFiConnectRequest(Ssid, line)).Subscribe(text =>
            {
                var res = JsonUtility.FromJson<NetConnectResponse>(text);
                if (IsSuccess(res)) Change("CheckWifiConnect");
                else if (Active) Show("app.net.connect_failed", res.message);
            }, err =>
            {
                if (Active) Show("app.net.connect_failed", err.Message);
            });
        }
    }
}
