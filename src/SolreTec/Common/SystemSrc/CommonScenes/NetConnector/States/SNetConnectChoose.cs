/*
 * A network-setup state that shows its prompt on entry. On each typed line it moves to the cable
 * or the Wi-Fi state, and any other input shows the prompt again.
 */
namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>Asks for the kind of connection: "1" the cable, "2" Wi-Fi.</summary>
    public class SNetConnectChoose : ANetState
    {
        public override string StateName => "ConnectChoose";

        public SNetConnectChoose()
        {
            AddEnter(() => Show("app.net.choose"));
        }

        protected override void OnTyped(string line)
        {
            if (line == "1") Change("ConnectLink");
            else if (line == "2") Change("SelectWifi");
            else Show("app.net.choose");
        }
    }
}
