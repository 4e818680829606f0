namespace FruitSlots._SRC.Data
{
    /// <summary>
    /// A seat's status, shown by its status panel, wait plate and tooltip.
    /// </summary>
    public enum EFruitPlayerStatus
    {
        Unknown,
        Ready,
        Wait,
        Play,
        Win,
        Lose
    }
}
