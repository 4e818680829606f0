namespace RocketGame
{
    /// <summary>
    /// Keys of the rocket game's model.
    /// </summary>
    public static class GameParams
    {
        public const string PlayersCount = "PlayersCount";
        public const string History = "History";
        public const string Bots = "Bots";
    }
}
