// Stands in for Unity; not the engine. EventSystem: graphic raycasts and pointer down/up/click from Input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public int pointerId { get; set; }
        public InputButton button { get; set; }
    }
    public struct RaycastResult
    {
        public GameObject gameObject;
        public int index;
        public Vector2 screenPosition;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        Dictionary<int, GameObject> pressed = new Dictionary<int, GameObject>();

        static void HostReset() { if (!current) current = null; }
        void OnEnable() => current = this;
        void OnDisable() { if (ReferenceEquals(current, this)) current = null; pressed.Clear(); }

        /// <summary>
        /// Mouse and touch input are read directly every frame, without Unity's input modules.
        /// </summary>
        void Update()
        {
            if (!ReferenceEquals(current, this)) return;
            if (Input.GetKeyDown(KeyCode.Mouse0)) Press(-1, Input.mousePosition);
            if (Input.GetKeyUp(KeyCode.Mouse0)) Release(-1, Input.mousePosition);
            foreach (var t in Input.touches)
                if (t.phase == TouchPhase.Began) Press(t.fingerId, t.position);
                else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) Release(t.fingerId, t.position);
        }

        void Press(int id, Vector2 at)
        {
            var data = new PointerEventData(this) { position = at, pointerId = id };
            var hit = Top(data);
            var target = Handler<IPointerDownHandler>(hit) ?? Handler<IPointerClickHandler>(hit);
            pressed[id] = target;
            Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
        }
        void Release(int id, Vector2 at)
        {
            if (!pressed.Remove(id, out var target) || target == null) return;
            var data = new PointerEventData(this) { position = at, pointerId = id };
            Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            if (target == Handler<IPointerClickHandler>(Top(data))) Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }
        GameObject Top(PointerEventData data)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }
        static bool Live(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;
        static GameObject Handler<T>(GameObject go)
        {
            for (var t = go == null ? null : go.transform; t != null; t = t.parent)
                if (t.gameObject.components.Any(c => c is T && Live(c))) return t.gameObject;
            return null;
        }
        static void Execute<T>(GameObject go, Action<T> send)
        {
            if (go == null) return;
            foreach (var c in go.components.ToArray())
                if (c is T h && Live(c))
                {
                    try { send(h); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        /// <summary>
        /// Every root object in Host.objects is walked, with no raycasters, canvases, cameras or
        /// sort order involved. The graphic visited last is listed first, while Unity sorts its
        /// hits by canvas and depth.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Hit(Host.objects.Where(g => g.transform.parent == null).Select(g => g.transform).ToArray(), eventData.position, raycastResults);
        }
        internal static void Hit(IEnumerable<Transform> roots, Vector2 at, List<RaycastResult> results)
        {
            var drawn = new List<GameObject>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                if (t.gameObject.components.Any(c => c is Graphic g && g.isActiveAndEnabled && g.raycastTarget && g.rectTransform != null && g.rectTransform.Contains(at))) drawn.Add(t.gameObject);
                foreach (var child in t.children) Walk(child);
            }
            foreach (var root in roots) Walk(root);
            for (int i = drawn.Count - 1; i >= 0; i--) results.Add(new RaycastResult { gameObject = drawn[i], index = results.Count, screenPosition = at });
        }
    }
}
