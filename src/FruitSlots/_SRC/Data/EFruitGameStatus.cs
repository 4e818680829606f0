namespace FruitSlots._SRC.Data
{
    /// <summary>
    /// The round's phase, as the main FSM's states publish it.
    /// </summary>
    public enum EFruitGameStatus
    {
        Unknown,
        Bet,
        PlayStart,
        PlayStop,
        Win
    }
}
