/*
 * Easing curves that EasingPath offers. Linear, value 0, is the default.
 */
namespace org.ElvoMex.Tools.Anims
{
    public enum EEasingType
    {
        Linear,
        QuadEaseIn,
        CubicEaseIn,
        CubicEaseOut,
        CircEaseIn,
        CircEaseOut
    }
}
