/*
 * Visual states of an animated button. Normal, value 0, is the default.
 */
namespace org.ElvoMex.Tools.Buttons.ButtonWithAnimator
{
    public enum BtnStateAnimType
    {
        Normal,
        Hover,
        Pressed,
        Disable
    }
}
