namespace RocketGame.Bg
{
    /// <summary>
    /// A background part driven by the round's progress (0 at take-off, 1 at the top).
    /// </summary>
    public interface IObjectProgress
    {
        void SetProgress(float globalProgress);

        void Run();

        void Stop();

        void ResetThis();
    }
}
