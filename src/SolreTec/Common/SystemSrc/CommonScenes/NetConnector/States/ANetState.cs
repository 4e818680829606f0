using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.CommonScenes.NetConnector.States
{
    /// <summary>
    /// A network setup step: collects the typed text while current and hands it to OnTyped when
    /// "EnterKey" is pressed; shows its messages in the model's "NetMessage".
    /// </summary>
    public abstract class ANetState : FSMState
    {
        private string _typed = "";

        protected ANetState()
        {
            AddEnter(() => _typed = "");
            AddLoop(() => _typed += Input.inputString, 0);
            Bind<string>("OnBtn", OnBtn);
        }

        protected static WiFiApiClient Api => WiFiApiClient.Instance;

        /// <summary>False once the machine has left this state, so late replies are dropped.</summary>
        protected bool Active => Parent.Current == this;

        protected static bool IsSuccess(NetConnectResponse response) => response?.status == "success";

        protected virtual void OnTyped(string line)
        {
        }

        protected void Show(string key, params object[] args)
        {
            var text = Text.Get(key, args);
            Model.Set("NetMessage", text);
            Log.Info(text);
        }

        protected void Change(string state)
        {
            if (Active) Parent.Change(state);
        }

        protected void GoToLauncher()
        {
            Show("app.net.connected");
            SceneLogger.ChangeScene("LauncherPin");
        }

        private void OnBtn(string button)
        {
            if (button != "EnterKey") return;
            var line = _typed.Trim();
            _typed = "";
            OnTyped(line);
        }
    }
}
