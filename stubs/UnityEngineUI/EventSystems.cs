// Stand-in for Unity's engine, UnityEngine.EventSystems: the scene's EventSystem, pointer data and the UI raycast.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;

        public static EventSystem current
        {
            get
            {
                if (!s_current || !s_current.isActiveAndEnabled) s_current = FindObjectOfType<EventSystem>();
                return s_current;
            }
            set { s_current = value; }
        }

        void Awake() { if (isActiveAndEnabled) s_current = this; }
        void OnEnable() { s_current = this; }
        void OnDestroy() { if (s_current == this) s_current = null; }

        /// <summary>
        /// Tests every enabled raycast-target Graphic's rectangle directly, with no Canvas,
        /// raycaster or camera, where Unity goes through its raycaster modules.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic g, List<int> order)>();
            var roots = new List<Transform>();
            foreach (var g in FindObjectsOfType<Graphic>())
                if (g.raycastTarget && g.isActiveAndEnabled && g.Contains(eventData.position))
                    hits.Add((g, HierarchyOrder(g.transform, roots)));
            hits.Sort((a, b) => Compare(b.order, a.order));
            foreach (var h in hits) raycastResults.Add(new RaycastResult { gameObject = h.g.gameObject });
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>
        /// The pointer id is ignored and the mouse position is always used, while Unity checks the
        /// pointer with that id.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        // Sibling indices from the root down; roots are ordered by first appearance.
        static List<int> HierarchyOrder(Transform t, List<Transform> roots)
        {
            var path = new List<int>();
            for (; t.parent != null; t = t.parent)
            {
                var p = t.parent;
                int i = 0;
                while (p.GetChild(i) != t) i++;
                path.Insert(0, i);
            }
            int r = roots.IndexOf(t);
            if (r < 0) { r = roots.Count; roots.Add(t); }
            path.Insert(0, r);
            return path;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
