// Stand-in for the Unity engine (not Unity's code): UnityEvent and the event system's data and
// handler interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Runtime listeners only; they are not serialized, so a clone starts without them.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] protected List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        protected void Add(Delegate d) => listeners.Add(d);

        protected void Remove(Delegate d)
        {
            int index = listeners.LastIndexOf(d);
            if (index >= 0) listeners.RemoveAt(index);
        }

        protected IEnumerable<T> Snapshot<T>() => listeners.OfType<T>().ToList();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot<UnityAction>()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot<UnityAction<T0>>()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Snapshot<UnityAction<T0, T1, T2>>()) a(arg0, arg1, arg2); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here. Unity's BaseEventData keeps it and reads its
        /// current input module and selected object from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;

        public static EventSystem current => FindObjectOfType<EventSystem>();

        public GameObject firstSelectedGameObject { get; set; }

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selection) => SetSelectedGameObject(selection, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selection, BaseEventData pointer)
        {
            if (selection == selected) return;
            GameObject previous = selected;
            selected = selection;
            if (previous != null) foreach (IDeselectHandler h in previous.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            if (selection != null) foreach (ISelectHandler h in selection.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
        }
    }
}
