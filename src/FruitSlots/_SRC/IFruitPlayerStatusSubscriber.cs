using FruitSlots._SRC.Data;

namespace FruitSlots._SRC
{
    /// <summary>
    /// A part of a seat that follows the seat's status.
    /// </summary>
    public interface IFruitPlayerStatusSubscriber
    {
        void SetPlayerStatus(EFruitPlayerStatus status);
    }
}
