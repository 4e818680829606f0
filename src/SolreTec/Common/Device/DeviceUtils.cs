using SolreTec.Common.GameComponents.Colors;

namespace SolreTec.Common.Device
{
    public static class DeviceUtils
    {
        /// <summary>
        /// Seats 1 to 8 each have their colour, any other index None.
        /// </summary>
        public static EPlayerColor GetPlayerColorAtIndex(int playerIndex) =>
            playerIndex is >= 1 and <= 8 ? (EPlayerColor)playerIndex : EPlayerColor.None;
    }
}
