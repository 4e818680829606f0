/*
 * Shows the player's error until GoBack runs, then returns to the state that GoToError stored in
 * NextErrorState. GoBack is registered once through AddOne with 1.5 and is also called on any
 * device release.
 */
using org.ElvoMex.Core;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// States ответственный за обработку сообщений об ошибках
    /// </summary>
    public class SPErrorFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "Error";

        public SPErrorFruit(int playerIndex) : base(playerIndex)
        {
            AddEnter(EnterThis);
            AddExit(ExitThis);
            AddOne(GoBack, 1.5f);

            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            SelectSector = 0;
            Model.Set(this.Field("ErrorVisible"), true);
        }

        private void ExitThis()
        {
            Model.Set(this.Field("ErrorVisible"), false);
        }

        public void GoBack()
        {
            GoNextState();
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            if (!value)
            {
                GoBack();
            }
        }

        private void GoNextState()
        {
            // The key is cleared after reading so a stale target is not reused; an empty or
            // missing value falls back to Ready.
            var next = Model.GetString("NextErrorState");
            Model.Set("NextErrorState", null);
            Parent.Change(string.IsNullOrEmpty(next) ? "Ready" : next);
        }
    }
}
