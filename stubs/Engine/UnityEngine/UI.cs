// Stands in for the engine's UI package (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and for
// UnityEngine.Serialization, which the code only imports. Components hold their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Material material_;

        public virtual Color color { get; set; } = Color.white;

        /// <summary>A blank material until one is set.</summary>
        public virtual Material material { get => material_ ??= new Material(); set => material_ = value; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// Stores any value, unlike Unity, which clamps fillAmount to the range 0 to 1.
        /// </summary>
        public float fillAmount { get; set; } = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    /// <summary>The pointer moving in shows the Highlighted state, moving out the Normal one.</summary>
    public class Selectable : MonoBehaviour
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        /// <summary>
        /// Empty here, so entering or leaving with the pointer changes nothing visible, unlike
        /// Unity, where the transition tints, swaps sprites or animates the target graphic.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => DoStateTransition(SelectionState.Highlighted, false);
        public virtual void OnPointerExit(PointerEventData eventData) => DoStateTransition(SelectionState.Normal, false);
    }

    /// <summary>
    /// Has no onClick event and no click handling, unlike Unity's Button.
    /// </summary>
    public class Button : Selectable
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public enum EventTriggerType { PointerDown = 2, PointerUp = 3 }

    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers { get; set; } = new();

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new();
        }

        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => new List<UnityAction<T0>>(listeners).ForEach(l => l(arg0));
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Only makes the namespace exist.</summary>
    static class Namespace
    {
    }
}
