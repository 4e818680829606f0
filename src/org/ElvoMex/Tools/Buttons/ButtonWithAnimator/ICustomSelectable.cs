/*
 * Exposes a button's current visual state and raises an event whenever that state changes.
 */
using System;

namespace org.ElvoMex.Tools.Buttons.ButtonWithAnimator
{
    public interface ICustomSelectable
    {
        BtnStateAnimType CurrentState { get; }

        event Action<BtnStateAnimType> OnChangeState;
    }
}
