/*
 * Base for components that follow a sibling ICustomSelectable's state. The constructor registers
 * handlers through AddAwake, AddStart and AddDestroy. The awake handler fetches the selectable and
 * subscribes to OnChangeState, the start handler applies the current state once, and the destroy
 * handler unsubscribes. Subclasses implement ApplyState.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace org.ElvoMex.Tools.Buttons.ButtonWithAnimator
{
    [RequireComponent(typeof(ButtonTrigger))]
    public abstract class ASelectableAnimState : SerializedMonoBehaviourTool
    {
        private ICustomSelectable _selectable;

        protected BtnStateAnimType State => _selectable.CurrentState;

        public ASelectableAnimState()
        {
            AddAwake(AwakeThis);
            AddStart(OnStart);
            AddDestroy(OnDestroyThis);
        }

        protected virtual void AwakeThis()
        {
            _selectable = GetComponent<ICustomSelectable>();
            _selectable.OnChangeState += OnChangeState;
        }

        protected void OnStart()
        {
            StartThis();
            // Runs after StartThis so that subclass setup is finished before the first state is
            // shown.
            ApplyState(State);
        }

        protected void OnDestroyThis()
        {
            _selectable.OnChangeState -= OnChangeState;
        }

        private void OnChangeState(BtnStateAnimType state)
        {
            ApplyState(state);
        }

        protected virtual void StartThis()
        {
        }

        protected abstract void ApplyState(BtnStateAnimType state);
    }
}
