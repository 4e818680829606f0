namespace RocketGame
{
    /// <summary>
    /// Names of the rocket game's screen and sound events.
    /// </summary>
    public static class DEventManager
    {
        public const string OnManDrop = "OnManDrop";
        public const string OnSoundManagerPlay = "OnSoundManagerPlay";
        public const string OnSoundManagerLoop = "OnSoundManagerLoop";
        public const string OnSoundManagerStop = "OnSoundManagerStop";
        public const string UfoDropTextShowDone = "UfoDropTextShowDone";
    }
}
