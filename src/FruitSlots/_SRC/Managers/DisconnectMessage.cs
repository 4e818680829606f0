using org.ElvoMex.Core;
using org.ElvoMex.Core.Translation;

namespace FruitSlots._SRC.Managers
{
    /// <summary>
    /// The lost-connection message of the game screen, kept where the disconnect screen keeps its own.
    /// </summary>
    public static class DisconnectMessage
    {
        public static void SetDisconnect(bool value) =>
            Settings.GlobalModel.Set("DisconnectMessage", value ? Text.Get("app.error.connection_lost") : "");
    }
}
