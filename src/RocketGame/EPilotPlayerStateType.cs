namespace RocketGame
{
    /// <summary>
    /// What a seat's panel shows: no bet, choosing a bet, bet placed, flying, cashed out, the win
    /// shown, crashed, a jackpot popup, taking.
    /// </summary>
    public enum EPilotPlayerStateType
    {
        Empty,
        Ready,
        WaitPlay,
        Play,
        Win,
        WinInfo,
        Lose,
        Jp,
        Grab
    }
}
