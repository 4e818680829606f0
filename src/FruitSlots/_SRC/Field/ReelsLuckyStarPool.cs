using org.ElvoMex.Core;

namespace FruitSlots._SRC.Field
{
    /// <summary>
    /// The stars under this object, handed out one per flight.
    /// </summary>
    public class ReelsLuckyStarPool : ObjectPool<ReelsLuckyStar>
    {
    }
}
