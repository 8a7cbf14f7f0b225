// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, event data, EventTrigger, and a stand-in-only EventSystem.Tap.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
        Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public GameObject pointerPress;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        // The pointer events this component answers (Unity: the handler interfaces it implements), and its answer.
        internal virtual bool Handles(EventTriggerType type) => false;
        internal virtual void OnPointerEvent(EventTriggerType type, PointerEventData data) { }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        internal void Run(EventTriggerType type, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == type) e.callback.Invoke(data);
        }
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>Stand-in only: a touch on <paramref name="go"/> (down, up, click), sent as Unity's input module does to the
        /// nearest object up the hierarchy that answers each event (Button, Toggle, EventTrigger). True if anything answered.</summary>
        public static bool Tap(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var data = new PointerEventData();
            var press = Handler(go, EventTriggerType.PointerDown);
            Execute(press, EventTriggerType.PointerDown, data);
            var click = Handler(go, EventTriggerType.PointerClick);
            press ??= click;
            data.pointerPress = press;
            Execute(press, EventTriggerType.PointerUp, data);
            Execute(click, EventTriggerType.PointerClick, data);
            return press != null;
        }

        static IEnumerable<Component> Answering(GameObject go, EventTriggerType type) =>
            go.GetComponents<Component>().Where(c => c is EventTrigger t ? t.isActiveAndEnabled : c is UIBehaviour u && u.isActiveAndEnabled && u.Handles(type));

        static GameObject Handler(GameObject go, EventTriggerType type)
        {
            for (var t = go.transform; t != null; t = t.parent) if (Answering(t.gameObject, type).Any()) return t.gameObject;
            return null;
        }

        static void Execute(GameObject go, EventTriggerType type, PointerEventData data)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in Answering(go, type).ToArray())
                if (c is EventTrigger t) t.Run(type, data); else PlayerLoop.Guard(() => ((UIBehaviour)c).OnPointerEvent(type, data));
        }
    }
}
