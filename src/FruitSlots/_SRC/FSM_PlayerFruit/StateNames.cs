/*
 * Holds the seat's state names as string constants, one static class per state, so code can name a
 * state without referring to the state's type.
 */
namespace FruitSlots._SRC.FSM_PlayerFruit
{
    // The names of the seat's states, each its state's StateName.
    public static class InitFruitS { public const string Name = "Init"; }
    public static class ReadyFruitS { public const string Name = "Ready"; }
    public static class BetReadyS { public const string Name = "BetReady"; }
    public static class BetRoundNextS { public const string Name = "BetRoundNext"; }
    public static class ReadyHiloS { public const string Name = "ReadyHilo"; }
    public static class WaitRiskHiloS { public const string Name = "WaitRiskHilo"; }
    public static class RiskResultHiloS { public const string Name = "RiskResultHilo"; }
    public static class RiskWinS { public const string Name = "RiskWin"; }
    public static class RiskLoseS { public const string Name = "RiskLose"; }
}
