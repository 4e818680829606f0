// Namespaces that the game's code imports although it uses no type from them.
namespace FruitSlots._SRC.FSM_TicketGame { }
