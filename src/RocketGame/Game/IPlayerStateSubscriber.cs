namespace RocketGame.Game
{
    /// <summary>
    /// A part of a seat's panel that follows the seat's state.
    /// </summary>
    public interface IPlayerStateSubscriber
    {
        void SetState(EPilotPlayerStateType state);
    }
}
