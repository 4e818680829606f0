/*
 * A network-setup state that scans on entry and keeps the last list it received, so a typed number
 * is checked against the list that was shown. Scan and WPS results arrive later through UniRx
 * subscriptions. Scan results and failure messages are shown only while the state is still Active.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>
    /// Scans the Wi-Fi networks and lists them; a typed number picks one for the password, "wps"
    /// connects by the router's WPS button, anything else scans again.
    /// </summary>
    public class SNetSelectWifi : ANetState
    {
        /// <summary>
        /// Starts empty, so a number typed before the first scan returns matches nothing and starts
        /// a new scan.
        /// </summary>
        private List<WiFiNetwork> _networks = new();

        public override string StateName => "SelectWifi";

        public SNetSelectWifi()
        {
            AddEnter(Scan);
        }

        private void Scan()
        {
            Show("app.net.scanning");
            Api.ScanWiFiNetworks().Subscribe(list =>
            {
                if (!Active) return;
                // The list is replaced only while Active, so a late result never changes the
                // choices of a state already left.
                _networks = list;
                Model.Set("WifiNetworks", list);
                Show("app.net.select", string.Join("\n", list.Select((n, i) =>
                    $"{i + 1}. {n.SSID} ({n.SignalStrength}%, {n.Security}){(n.Connected ? " *" : "")}")));
            }, err =>
            {
                if (Active) Show("app.net.scan_failed", err.Message);
            });
        }

        protected override void OnTyped(string line)
        {
            // Numbers are 1-based. With three networks, "3" picks _networks[2], while "0" or "4"
            // falls through to a rescan.
            if (int.TryParse(line, out var number) && number >= 1 && number <= _networks.Count)
            {
                Model.Set("WifiSsid", _networks[number - 1].SSID);
                Change("ConnectWifi");
            }
            else if (line == "wps")
            {
                Show("app.net.wps");
                Api.ConnectViaWps().Subscribe(res =>
                {
                    if (IsSuccess(res)) Change("CheckWifiConnect");
                    else if (Active) Show("app.net.connect_failed", res.message);
                }, err =>
                {
                    if (Active) Show("app.net.connect_failed", err.Message);
                });
            }
            else
            {
                // Empty or unrecognised input, including a number out of range, scans again.
                Scan();
            }
        }
    }
}
