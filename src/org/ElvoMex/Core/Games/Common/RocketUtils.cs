using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Model;
using RocketGame;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace org.ElvoMex.Core.Games.Common
{
    /// <summary>
    /// The rocket game's model: the pilot info, and the seats' own bets in the round's bot list, shown
    /// at once and replaced by the next update.
    /// </summary>
    public static class RocketUtils
    {
        /// <summary>
        /// The bet sizes, the default bet and the time between two values of the flight (ms); then the
        /// seats show their balances and bets anew ("OnFormatRefresh"), in the info's format and sizes.
        /// </summary>
        public static void ApplyInfo(this DynamicModel model, PPilotInfo info)
        {
            model.Set("BetArray", info.Bets.Select(b => (int)b).ToArray());
            model.Set("BetDefault", (int)info.BetDefault);
            model.Set("TickTime", (long)info.TickTime);
            model.EventManager.Invoke("OnFormatRefresh");
        }

        /// <summary>
        /// This device's bot for a seat's bet, named by the token's first four hex digits and the seat.
        /// </summary>
        public static PPilotBot CreateBot(PPilotBet bet, int playerIndex) => new()
        {
            Token = GameClient.Instance.Token, Id = bet.Id, Win = bet.Win,
            Name = $"{GameClient.Instance.Token.ToKeyString()[..4]}-{playerIndex}"
        };

        /// <summary>
        /// Puts the bot first, in place of the one of the same name.
        /// </summary>
        public static void InsertBot(PPilotBot bot) => SetBots(Bots.Where(b => b.Name != bot.Name).Prepend(bot));

        /// <summary>
        /// Removes this device's bots of the bet.
        /// </summary>
        public static void RemoveBot(ulong betId) =>
            SetBots(Bots.Where(b => b.Id != betId || b.Token != GameClient.Instance.Token));

        private static List<PPilotBot> Bots => Settings.Model.GetList(GameParams.Bots, new List<PPilotBot>());

        private static void SetBots(IEnumerable<PPilotBot> bots) => Settings.Model.Set(GameParams.Bots, bots.ToList());
    }
}
