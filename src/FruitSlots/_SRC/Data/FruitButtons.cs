namespace FruitSlots._SRC.Data
{
    /// <summary>
    /// Sector ids of a seat's panel: the bet sectors are 1–8 (Bet is the first), the game buttons 101–102, the
    /// risk game's 111–115 (AStatePlayerBaseFruit lists them).
    /// </summary>
    public static class FruitButtons
    {
        public const int Bet = 1;
        public const int Clear = 101;
        public const int Play = 102;
        /// <summary>Halves the risk stake.</summary>
        public const int HiloHalf = 111;
        /// <summary>Doubles the risk stake.</summary>
        public const int HiloDouble = 112;
        public const int HiloSmall = 113;
        public const int HiloBig = 114;
        public const int HiloTakePoints = 115;
    }
}
