using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// The current scene's model and state machine, and GlobalModel, which lives as long as the
    /// program. Model starts as an empty SimpleModel until a scene sets its own.
    /// </summary>
    public static class Settings
    {
        public static DynamicModel Model { get; set; } = new SimpleModel();

        public static DynamicModel GlobalModel { get; set; } = new SimpleModel();

        public static FSM Fsm { get; set; }

        /// <summary>
        /// Raises the event on the model's EventManager, then on the current state of Fsm.
        /// </summary>
        public static void Invoke(string eventName, params object[] args)
        {
            Model?.EventManager.Invoke(eventName, args);
            Fsm?.Invoke(eventName, args);
        }
    }
}
