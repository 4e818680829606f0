namespace SolreTec.Common
{
    /// <summary>
    /// Kinds of the "OnStatsEvent" statistics event (seat, kind).
    /// </summary>
    public enum StatsEventType
    {
        disconnect,
        reconnect,
        rocket_take_timeout_x2,
        rocket_take_timeout_x5,
        rocket_take_timeout_x10,
        rocket_take_timeout_x50,
        rocket_take_timeout_x100,
        rocket_take_timeout_x500,
        rocket_take_timeout_x1000
    }
}
