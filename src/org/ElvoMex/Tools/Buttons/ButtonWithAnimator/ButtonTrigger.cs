/*
 * A UI Button that also reports a reduced state. Each visual transition is mapped to a
 * BtnStateAnimType, kept in CurrentState, and raised through OnChangeState only when it differs
 * from the previous value. Pointer enter and exit keep a hover flag, which replaces Selected when
 * _disableSelectState is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace org.ElvoMex.Tools.Buttons.ButtonWithAnimator
{
    public class ButtonTrigger : Button, ICustomSelectable
    {
        [SerializeField] private bool _disableSelectState = true;
        private bool _isHover = false;
        public BtnStateAnimType CurrentState { get; protected set; }
        public event Action<BtnStateAnimType> OnChangeState;
        
        /// <summary>
        /// With _disableSelectState on, Selected is shown and tracked as Highlighted or Normal
        /// depending on hover.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            if (_disableSelectState && state == SelectionState.Selected)
            {
                state = _isHover ? SelectionState.Highlighted : SelectionState.Normal;
            }
            
            base.DoStateTransition(state, instant);
            
            var previousState = CurrentState;
            // Selected and Normal both map to Normal, so a selected button still reports Normal
            // when _disableSelectState is off. Any unlisted state keeps the previous value.
            CurrentState = state switch
            {
                SelectionState.Normal or SelectionState.Selected => BtnStateAnimType.Normal,
                SelectionState.Highlighted => BtnStateAnimType.Hover,
                SelectionState.Pressed => BtnStateAnimType.Pressed,
                SelectionState.Disabled => BtnStateAnimType.Disable,
                _ => CurrentState
            };

            if (previousState != CurrentState)
            {
                OnChangeState?.Invoke(CurrentState);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Set before the base call so that a transition triggered by the base handler already
            // reads the new hover flag.
            _isHover = true;
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            _isHover = false;
            base.OnPointerExit(eventData);
        }
    }
}
