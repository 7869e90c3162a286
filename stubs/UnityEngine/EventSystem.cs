// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (pointer events to the topmost graphic), raycasters, EventTrigger, event data and handler interfaces.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        // the mouse: what it is over, and per button the object that took the press
        internal static GameObject over;
        private static readonly GameObject[] press = new GameObject[3];

        // Once a frame: pointer exit and enter as the mouse moves, then down, up and click for each mouse button.
        internal static void Process()
        {
            // Only the mouse is read in this stub; Unity's standalone input module also turns
            // touches into pointer events.
            Vector2 mouse = Input.mousePosition;
            GameObject hit = Raycast(mouse);
            // Handlers receive only the button in this stub; Unity's pointer event data also
            // carries the pointer position, the pressed object and raycast results.
            var data = new PointerEventData(current);
            if (hit != over)
            {
                var before = new HashSet<Transform>();
                for (Transform t = over != null ? over.transform : null; t != null; t = t.parent) before.Add(t);
                var after = new HashSet<Transform>();
                for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent) after.Add(t);
                foreach (Transform t in before) if (!after.Contains(t)) Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
                over = hit;
                foreach (Transform t in after) if (!before.Contains(t)) Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            }
            for (int b = 0; b < 3; b++)
            {
                data.button = (PointerEventData.InputButton)b;
                if (Input.GetMouseButtonDown(b) && hit != null)
                {
                    GameObject down = Handler<IPointerDownHandler>(hit);
                    press[b] = down ?? Handler<IPointerClickHandler>(hit);
                    if (down != null) Execute<IPointerDownHandler>(down, h => h.OnPointerDown(data));
                }
                if (Input.GetMouseButtonUp(b) && press[b] != null)
                {
                    GameObject p = press[b];
                    press[b] = null;
                    Execute<IPointerUpHandler>(p, h => h.OnPointerUp(data));
                    if (hit != null && Handler<IPointerClickHandler>(hit) == p) Execute<IPointerClickHandler>(p, h => h.OnPointerClick(data));
                }
            }
        }

        // The nearest object from go upward with an enabled handler of T.
        private static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (T h in t.gameObject.GetComponents<T>())
                    if (!(h is Behaviour bh) || bh.isActiveAndEnabled) return t.gameObject;
            return null;
        }

        private static void Execute<T>(GameObject go, Action<T> send)
        {
            if (go == null) return;
            // the handlers are picked before any is called
            var all = new List<T>();
            foreach (T h in go.GetComponents<T>()) if (!(h is Behaviour bh) || bh.isActiveAndEnabled) all.Add(h);
            foreach (T h in all)
            {
                try { send(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // The topmost raycast target under the point: on the highest-sorted canvas, drawn last within it.
        private static GameObject Raycast(Vector2 screen)
        {
            Graphic best = null;
            (int, int, List<int>) bestKey = default;
            foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                Canvas c = g.canvas;
                if (c == null) continue;
                Canvas root = c.rootCanvas;
                GraphicRaycaster gr = root.GetComponent<GraphicRaycaster>();
                if (!root.enabled || gr == null || !gr.enabled || Blocked(g.transform)) continue;
                bool overlay = root.renderMode == RenderMode.ScreenSpaceOverlay || root.worldCamera == null;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screen, overlay ? null : root.worldCamera)) continue;
                Canvas sort = c;
                while (sort != root && !sort.overrideSorting) sort = sort.transform.parent.GetComponentInParent<Canvas>();
                var key = (overlay ? 1 : 0, sort.sortingOrder, Path(g.transform));
                if (best == null || Compare(key, bestKey) > 0) { best = g; bestKey = key; }
            }
            return best != null ? best.gameObject : null;
        }

        private static bool Blocked(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup cg = t.GetComponent<CanvasGroup>();
                if (cg != null && cg.enabled && !cg.blocksRaycasts) return true;
                if (cg != null && cg.ignoreParentGroups) return false;
            }
            return false;
        }

        // sibling indices from the top: a later path is drawn later
        private static List<int> Path(Transform t)
        {
            var l = new List<int>();
            for (; t != null; t = t.parent) l.Insert(0, t.GetSiblingIndex());
            return l;
        }

        private static int Compare((int, int, List<int>) a, (int, int, List<int>) b)
        {
            if (a.Item1 != b.Item1) return a.Item1.CompareTo(b.Item1);
            if (a.Item2 != b.Item2) return a.Item2.CompareTo(b.Item2);
            for (int i = 0; i < Math.Min(a.Item3.Count, b.Item3.Count); i++)
                if (a.Item3[i] != b.Item3[i]) return a.Item3[i].CompareTo(b.Item3[i]);
            return a.Item3.Count.CompareTo(b.Item3.Count);
        }
    }

    public abstract partial class BaseRaycaster : UIBehaviour { }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    // Calls its entries' callbacks on the pointer events it lists.
    public partial class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable] public partial class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public partial class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        private void Fire(EventTriggerType id, BaseEventData d) { foreach (Entry e in triggers) if (e.eventID == id) e.callback.Invoke(d); }
        public void OnPointerEnter(PointerEventData d) => Fire(EventTriggerType.PointerEnter, d);
        public void OnPointerExit(PointerEventData d) => Fire(EventTriggerType.PointerExit, d);
        public void OnPointerDown(PointerEventData d) => Fire(EventTriggerType.PointerDown, d);
        public void OnPointerUp(PointerEventData d) => Fire(EventTriggerType.PointerUp, d);
        public void OnPointerClick(PointerEventData d) => Fire(EventTriggerType.PointerClick, d);
    }

    public partial class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub; Unity's event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}
