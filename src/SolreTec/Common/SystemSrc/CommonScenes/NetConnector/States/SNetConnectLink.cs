using UniRx;

namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>
    /// Cable: checks the connection every 2 s until it works, then goes on to the launcher; Enter goes
    /// back to the choice.
    /// </summary>
    public class SNetConnectLink : ANetState
    {
        private bool _busy;

        public override string StateName => "ConnectLink";

        public SNetConnectLink()
        {
            AddEnter(() => Show("app.net.link"));
            AddLoop(Check, 2);
        }

        protected override void OnTyped(string line) => Change("ConnectChoose");

        private void Check()
        {
            if (_busy) return;
            _busy = true;
            Api.CheckConnection().Subscribe(res =>
            {
                _busy = false;
                if (Active && IsSuccess(res)) GoToLauncher();
            }, err => _busy = false);
        }
    }
}
