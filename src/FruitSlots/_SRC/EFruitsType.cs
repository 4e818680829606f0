namespace FruitSlots._SRC
{
    /// <summary>
    /// The wheel's symbols by the server's symbol number: the fruits 0–7 (bet sector 1–8), then the two lucky
    /// sectors that win no bet of their own.
    /// </summary>
    public enum EFruitsType
    {
        Cherry,
        Orange,
        Banana,
        Bell,
        Watermelon,
        Grapes,
        Triple,
        Bar,
        LuckyBlue,
        LuckyPurple
    }
}
