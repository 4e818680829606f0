using UniRx;

namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>
    /// Waits for the Wi-Fi service to answer its ping, then goes on to the launcher when the network
    /// already works, or to the choice of cable or Wi-Fi.
    /// </summary>
    public class SNetInit : ANetState
    {
        private bool _busy;

        public override string StateName => "Init";

        public SNetInit()
        {
            AddEnter(() => Show("app.net.init"));
            AddLoop(Check, 2, -2);
        }

        private void Check()
        {
            if (_busy) return;
            _busy = true;
            Api.Ping().ContinueWith(_ => Api.CheckConnection()).Subscribe(res =>
            {
                _busy = false;
                if (!Active) return;
                if (IsSuccess(res)) GoToLauncher();
                else Change("ConnectChoose");
            }, err =>
            {
                _busy = false;
                if (Active) Show("app.net.service_unavailable");
            });
        }
    }
}
