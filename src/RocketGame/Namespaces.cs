// Namespaces that the game's code imports although it uses no type from them.
namespace RocketGame.FsmParts { }
namespace RocketGame.UI.Fsm { }
