/*
 * Restarts the scene when the server sends a pilot event that has a Restart part. It first fires
 * the FSM restart event and then queues ChangeScene as an action on a new path instead of calling
 * it directly.
 */
using System;
using SolreTec.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using Path = org.ElvoMex.Core.Path;

namespace RocketGame
{
    public class RocketRestartEventController : RestartEventController
    {
        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PPilotEvent>("OnPilotEvent", OnPilotEvent);
        }

        protected virtual void OnPilotEvent(PPilotEvent ev)
        {
            if (ev.Restart != null)
            {
                org.ElvoMex.Core.Settings.Fsm.Invoke(GameFsmEventParams.OnRestartEvent);
                Path = org.ElvoMex.Core.Path.CPath.Create().Action(() =>
                {
                    Log.Error($"RestartEventController.OnPilotEvent: Restarting scene");
                    ChangeScene();
                });
            }
        }
    }
}
