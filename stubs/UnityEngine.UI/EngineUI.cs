// Stand-in for the Unity engine's UI input (EventSystem / ExecuteEvents): the host's clicks, presses and drags on a GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Clicks the object (or the nearest ancestor handling clicks): a Button's onClick, a Toggle flips, other IPointerClickHandlers.
        /// False when nothing there can be clicked (inactive, behind a non-blocking CanvasGroup, not interactable, no handler).</summary>
        public static bool Click(GameObject go)
        {
            var hs = Handlers<IPointerClickHandler>(go);
            if (hs.Count == 0 || hs.All(h => h is Selectable s && !s.IsInteractable())) return false;
            var e = new PointerEventData();
            foreach (var h in hs) Safely(() => h.OnPointerClick(e));
            return true;
        }

        public static bool PointerDown(GameObject go) => Send<IPointerDownHandler>(go, (h, e) => h.OnPointerDown(e), Vector2.zero);
        public static bool PointerUp(GameObject go) => Send<IPointerUpHandler>(go, (h, e) => h.OnPointerUp(e), Vector2.zero);

        /// <summary>A drag by (dx, 0): drag (a ScrollRect there moves its content), then end, sent to the nearest object handling drags.</summary>
        public static bool Drag(GameObject go, float dx)
        {
            var target = Nearest(go, c => c is IDragHandler || c is IEndDragHandler);
            if (target == null) return false;
            var d = new Vector2(dx, 0);
            Send<IDragHandler>(target, (h, e) => h.OnDrag(e), d, false);
            Send<IEndDragHandler>(target, (h, e) => h.OnEndDrag(e), d, false);
            return true;
        }

        static bool Send<T>(GameObject go, Action<T, PointerEventData> call, Vector2 delta, bool bubble = true) where T : class
        {
            var hs = Handlers<T>(go, bubble);
            var e = new PointerEventData { delta = delta };
            foreach (var h in hs) Safely(() => call(h, e));
            return hs.Count > 0;
        }

        static void Safely(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>The enabled components handling T on the object, or (bubbling) on its nearest ancestor that has any.</summary>
        static List<T> Handlers<T>(GameObject go, bool bubble = true) where T : class
        {
            var at = bubble ? Nearest(go, c => c is T) : Hittable(go) ? go : null;
            return at == null ? new List<T>() : at.GetComponents<Component>().Where(Live).OfType<T>().ToList();
        }

        static GameObject Nearest(GameObject go, Func<Component, bool> handles)
        {
            if (!Hittable(go)) return null;
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponents<Component>().Any(c => Live(c) && handles(c))) return t.gameObject;
            return null;
        }

        static bool Live(Component c) => c != null && (!(c is Behaviour b) || b.isActiveAndEnabled);

        /// <summary>Active, and no enclosing enabled CanvasGroup (up to one that ignores its parents) stops raycasts.</summary>
        static bool Hittable(GameObject go) => go != null && go.activeInHierarchy && CanvasGroup.Allows(go.transform, g => g.blocksRaycasts);
    }
}
