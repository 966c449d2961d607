// Plain stand-in for the Unity engine's UnityEngine.EventSystems: pointer event data, the pointer handler interfaces and EventTrigger.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem { }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is ignored here, while Unity's BaseEventData keeps it to reach
        /// the current input module and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, BeginDrag, EndDrag }

    /// <summary>
    /// Only the seven pointer and drag handlers are implemented, so PointerEnter and PointerExit
    /// entries never fire; Unity's EventTrigger also handles enter, exit, scroll, select and more.
    /// </summary>
    public class EventTrigger : MonoBehaviour,
        IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> _triggers;
        int _triggersOwnerId;

        // A clone made by Instantiate gets its own list: the entries' kinds without the listeners added in code.
        public List<Entry> triggers
        {
            get
            {
                if (_triggersOwnerId != GetInstanceID())
                {
                    _triggers = (_triggers ?? new List<Entry>()).Select(e => new Entry { eventID = e.eventID }).ToList();
                    _triggersOwnerId = GetInstanceID();
                }
                return _triggers;
            }
            set { _triggers = value; _triggersOwnerId = GetInstanceID(); }
        }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToList())
                if (entry.eventID == id) entry.callback?.Invoke(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
    }
}
