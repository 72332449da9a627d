// Stand-in for Unity's engine (UnityEngine): Transform hierarchy (world position = parent position + parent scale × local position, no rotation) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 lossyScale => par == null ? ls : Vector3.Scale(par.lossyScale, ls);
        public Vector3 position
        {
            get => par == null ? lp : par.position + Vector3.Scale(par.lossyScale, lp);
            set => lp = par == null ? value : Div(value - par.position, par.lossyScale);
        }
        static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

        public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
        public Transform parent { get => par; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (var t = p; t != null; t = t.par) if (t == this) { Debug.LogError("SetParent: cannot parent a transform to itself or its child"); return; }
            if (p == par) return;
            var wp = position; var ws = lossyScale;
            bool before = go.activeInHierarchy;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (worldPositionStays) { position = wp; ls = p == null ? ws : Div(ws, p.lossyScale); }
            World.ActiveChanged(go, before);
        }

        public int childCount => kids.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException, where Unity throws
        /// a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index) => kids[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.kids.Find(k => k.go.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);
        public IEnumerator GetEnumerator() { for (int i = 0; i < kids.Count; i++) yield return kids[i]; }
        public void Translate(Vector3 translation) => position += translation;

        internal static RectTransform MakeRect(GameObject go)
        {
            var old = go.tr;
            var rt = new RectTransform { go = go, par = old.par, lp = old.lp, ls = old.ls };
            rt.kids.AddRange(old.kids);
            foreach (var k in rt.kids) k.par = rt;
            if (old.par != null) old.par.kids[old.par.kids.IndexOf(old)] = rt;
            go.comps[0] = rt;
            go.tr = rt;
            old.destroyed = true;
            return rt;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 size = new Vector2(100, 100);
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
        /// <summary>
        /// The rect is always centred on the pivot and sized by sizeDelta, while Unity's also
        /// depends on pivot and anchors, so the two agree only for a centred pivot with the anchors
        /// together.
        /// </summary>
        public Rect rect => new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
    }
}
