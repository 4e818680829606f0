using UniRx;

namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>
    /// Shows the joined network and checks the connection every 2 s: on success goes on to the
    /// launcher; after MaxTries failures leaves the network and goes back to the list.
    /// </summary>
    public class SNetCheckWifiConnect : ANetState
    {
        private const int MaxTries = 5;
        private int _tries;
        private bool _busy;

        public override string StateName => "CheckWifiConnect";

        public SNetCheckWifiConnect()
        {
            AddEnter(Enter);
            AddLoop(Check, 2);
        }

        private void Enter()
        {
            _tries = 0;
            _busy = false;
            Show("app.net.checking");
            Api.GetCurrentConnection().Subscribe(con =>
            {
                if (Active) Show("app.net.joined", con.ssid, con.ipAddress);
            }, err => { });
        }

        private void Check()
        {
            if (_busy) return;
            _busy = true;
            Api.CheckConnection().Subscribe(res =>
            {
                if (!Active) return;
                if (IsSuccess(res)) GoToLauncher();
                else if (++_tries >= MaxTries) Api.Disconnect().Subscribe(_ => Fail(), _ => Fail());
                else _busy = false;
            }, err => _busy = false);
        }

        private void Fail()
        {
            if (!Active) return;
            Show("app.net.no_internet");
            Change("SelectWifi");
        }
    }
}
