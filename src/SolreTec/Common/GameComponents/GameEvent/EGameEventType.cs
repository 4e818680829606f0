namespace SolreTec.Common.GameComponents.GameEvent
{
    /// <summary>
    /// Money events shown to a seat, in the order of PlayerPopupController's popups.
    /// </summary>
    public enum EGameEventType
    {
        CashIn,
        CashOut,
        Jackpot,
        FinalBonus
    }
}
