namespace RocketGame
{
    /// <summary>
    /// How a seat's bet ended, for the "OnLogAction" record.
    /// </summary>
    public enum BetStatus
    {
        Win,
        Lose
    }
}
