// Stand-in for Unity's engine (UnityEngine): the player loop driven by the host (Player), the world of objects,
// messages by reflection, coroutines and yield instructions, Time and Input on simulated frames of 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameTime = 1f / 60f;
        public static bool QuitRequested { get; set; }
        public static event Action OnReset;
        public static event Action TweenUpdate;
        /// <summary>Exceptions thrown by game code inside messages and coroutines (logged like Unity, and kept here).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void Reset(string dataPath)
        {
            World.Clear();
            Coroutines.all.Clear();
            SceneManager.Clear();
            Resources.Clear();
            Input.Clear();
            Time.Clear();
            // Each reset seeds Random with the same value, so runs repeat exactly; Unity seeds it
            // differently at every start.
            Random.InitState(12345);
            GUI.LastLabel = null;
            Social.Active = new Social.Local();
            AndroidJavaObject.Calls.Clear();
            QuitRequested = false;
            Exceptions.Clear();
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Load();
            OnReset?.Invoke();
        }

        /// <summary>Blocks until every WWW request in flight has answered or the timeout passed; true when none is left.</summary>
        public static bool WaitRequests(int timeoutMs = 10000) => WWW.WaitAll(timeoutMs);

        public static GameObject MakePrefab(GameObject go) { go.asset = true; return go; }

        public static void Run(float seconds)
        {
            double end = Time.unscaled + seconds - 1e-6;
            while (Time.unscaled < end && !QuitRequested) Frame();
        }

        /// <summary>
        /// Only Start, Update and OnGUI run in a frame; FixedUpdate and LateUpdate are never called
        /// here, unlike Unity.
        /// </summary>
        public static void Frame()
        {
            WaitRequests(); // a loopback request answers within the frame: runs stay deterministic
            Time.Advance();
            Input.NextFrame();
            var b = World.behaviours;
            for (int i = 0; i < b.Count; i++)
                if (!b[i].started && World.Live(b[i]))
                {
                    b[i].started = true;
                    if (World.Of(b[i]).start is MethodInfo start) World.Invoke(b[i], start, null);
                }
            foreach (var mb in b.ToArray())
                if (World.Of(mb).update is MethodInfo update && mb.started && World.Live(mb)) World.Invoke(mb, update, null);
            Coroutines.Resume(false);
            if (TweenUpdate != null)
                foreach (Action h in TweenUpdate.GetInvocationList())
                    try { h(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var mb in b.ToArray())
                if (World.Of(mb).onGUI is MethodInfo onGUI && mb.started && World.Live(mb)) World.Invoke(mb, onGUI, null);
            Coroutines.Resume(true);
            World.EndOfFrame();
        }
    }

    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int hold, buildScene = -1;
        static readonly List<(Object o, double at)> doomed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        static bool dirty;

        internal sealed class Messages { internal MethodInfo start, update, onGUI; }
        static readonly Dictionary<Type, Messages> perType = new Dictionary<Type, Messages>();
        internal static Messages Of(MonoBehaviour mb)
        {
            if (mb.msgs != null) return mb.msgs;
            var t = mb.GetType();
            if (!perType.TryGetValue(t, out var m))
                perType[t] = m = new Messages { start = Pick(Methods(t, "Start"), 0), update = Pick(Methods(t, "Update"), 0), onGUI = Pick(Methods(t, "OnGUI"), 0) };
            return mb.msgs = m;
        }

        internal static void Clear()
        {
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); doomed.Clear(); hold = 0; buildScene = -1;
        }

        internal static void Register(GameObject g) { g.scene = buildScene >= 0 ? buildScene : SceneManager.active; objects.Add(g); }
        internal static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.go.activeInHierarchy;

        internal static void Attached(Component c)
        {
            if (c is MonoBehaviour mb && hold == 0 && c.go.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake");
            if (!mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Call(mb, "OnEnable");
        }

        // Awake (first time) or OnEnable for every component that is now active under g.
        internal static void WakeTree(GameObject g)
        {
            if (hold > 0 || g.destroyed || !g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && g.activeInHierarchy)
                {
                    if (!mb.awoken) Wake(mb);
                    else if (mb.enabled) Call(mb, "OnEnable");
                }
            foreach (var k in g.tr.kids.ToArray()) if (k.go.active) WakeTree(k.go);
        }

        static void SleepTree(GameObject g)
        {
            foreach (var k in g.tr.kids.ToArray()) if (k.go.active) SleepTree(k.go);
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed) Call(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject g, bool before)
        {
            if (g.destroyed || before == g.activeInHierarchy) return;
            if (before) { SleepTree(g); Coroutines.Sweep(); }
            else WakeTree(g);
        }

        internal static IEnumerable<Object> Found(Type type)
        {
            foreach (var g in objects)
            {
                if (g.destroyed) continue;
                if (type.IsInstanceOfType(g) && g.activeInHierarchy) yield return g;
                foreach (var c in g.comps) if (type.IsInstanceOfType(c) && g.activeInHierarchy) yield return c;
            }
        }

        static MethodInfo[] Methods(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            var l = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) l.Add(m);
            return methods[(type, name)] = l.ToArray();
        }

        internal static void Call(MonoBehaviour mb, string name) { var m = Methods(mb.GetType(), name); if (m.Length > 0 && Pick(m, 0) is MethodInfo p) Invoke(mb, p, null); }

        internal static bool Send(MonoBehaviour mb, string name, object arg)
        {
            if (mb.destroyed || !mb.go.activeInHierarchy) return false;
            var m = Methods(mb.GetType(), name);
            if (m.Length == 0) return false;
            var pick = arg != null ? Pick(m, 1) ?? Pick(m, 0) : Pick(m, 0) ?? Pick(m, 1);
            if (pick == null) return false;
            var args = pick.GetParameters();
            Invoke(mb, pick, args.Length == 0 ? null : new[] { arg ?? (args[0].ParameterType.IsValueType ? Activator.CreateInstance(args[0].ParameterType) : null) });
            return true;
        }

        static MethodInfo Pick(MethodInfo[] m, int argc) { foreach (var x in m) if (x.GetParameters().Length == argc) return x; return null; }

        internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Broadcast(string name, object arg = null)
        {
            foreach (var mb in behaviours.ToArray()) if (Live(mb)) Send(mb, name, arg);
        }

        internal static void Destroy(Object o, float t)
        {
            if (o is null) return;
            doomed.Add((o, t > 0 ? Time.now + t : double.MinValue));
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject g:
                    Teardown(g, g.activeInHierarchy);
                    g.tr.par?.kids.Remove(g.tr);
                    g.tr.par = null;
                    Coroutines.Sweep();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (mb.enabled && mb.go.activeInHierarchy) Call(mb, "OnDisable");
                        Call(mb, "OnDestroy");
                    }
                    c.go.comps.Remove(c);
                    c.destroyed = dirty = true;
                    Coroutines.Sweep();
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void Teardown(GameObject g, bool active)
        {
            if (g.destroyed) return;
            foreach (var k in g.tr.kids.ToArray()) Teardown(k.go, active && k.go.active);
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    if (active && mb.enabled) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
            g.destroyed = dirty = true;
            foreach (var c in g.comps) c.destroyed = true;
        }

        internal static void EndOfFrame()
        {
            if (doomed.Count > 0)
            {
                var due = doomed.FindAll(d => d.at <= Time.now);
                doomed.RemoveAll(d => d.at <= Time.now);
                foreach (var d in due) DestroyNow(d.o);
            }
            SceneManager.Process();
            if (!dirty) return;
            dirty = false;
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // Runs a scene builder: Awake waits until every object of the scene exists, as in a scene load.
        internal static void Build(int scene, Action build)
        {
            hold++; buildScene = scene;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { hold--; buildScene = -1; }
            foreach (var mb in behaviours.ToArray())
                if (!mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Wake(mb);
        }
    }

    // Instantiate: the copy gets the hierarchy and components of the original. Component fields are copied
    // the way Unity's serializer would for game scripts (public or [SerializeField], not [NonSerialized],
    // of a serializable type); for stand-in components (Stubs assembly) every field is copied. References to
    // objects inside the original hierarchy point to the copy's counterparts; arrays, List<>, Dictionary<,>
    // are copied; [Serializable] classes outside the BCL (e.g. UnityEvent) are deep-copied; other references shared.
    internal static class Clone
    {
        static readonly Func<object, object> memberwise = (Func<object, object>)typeof(object)
            .GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate(typeof(Func<object, object>));
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static T Make<T>(T original, Transform parent) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var o = original.ShallowCopy(); o.name = original.name + "(Clone)"; return (T)o; }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root;
            World.hold++;
            try
            {
                root = Tree(src, map, pairs);
                root.name = src.name + "(Clone)";
                var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                foreach (var (s, d) in pairs) CopyFields(s, d, map, copies);
                Transform st = src.tr, rt = root.tr;
                if (parent == null) rt.lp = st.position;
                else rt.SetParent(parent, false);
            }
            finally { World.hold--; }
            World.WakeTree(root);
            return (T)map[original];
        }

        static GameObject Tree(GameObject s, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name) { tag = s.tag };
            g.active = s.active;
            if (s.tr is RectTransform srt) Transform.MakeRect(g).size = srt.size;
            g.tr.lp = s.tr.lp; g.tr.ls = s.tr.ls;
            map[s] = g; map[s.tr] = g.tr;
            foreach (var c in s.comps)
            {
                if (c is Transform) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = g;
                if (c is Behaviour b) ((Behaviour)d).enabled = b.enabled;
                g.comps.Add(d);
                if (d is MonoBehaviour mb) World.behaviours.Add(mb);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var k in s.tr.kids) Tree(k.go, map, pairs).tr.SetParent(g.tr, false);
            return g;
        }

        static void CopyFields(object s, object d, Dictionary<Object, Object> map, Dictionary<object, object> copies)
        {
            for (var t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                    if (stub || Serialized(f)) f.SetValue(d, Fix(f.GetValue(s), map, copies));
            }
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);

        static bool SerializableType(Type t)
        {
            // Any value type passes, including a struct without [Serializable], which Unity's
            // serializer skips.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as arrays of arrays or lists of lists pass too, though Unity
            // does not serialize them.
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return Deep(t);
        }

        static bool Deep(Type t) => t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

        static object Fix(object v, Dictionary<Object, Object> map, Dictionary<object, object> copies)
        {
            switch (v)
            {
                // A null field of a [Serializable] class type stays null in the copy; Unity's
                // serializer gives such a field a new instance instead.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsValueType || v is Delegate) return v;
            // An object reached twice is copied once, so shared references and cycles are kept;
            // Unity's serializer stores plain [Serializable] objects inline, giving each field its
            // own copy.
            if (copies.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                copies[v] = na;
                if (!t.GetElementType().IsPrimitive)
                    for (int i = 0; i < na.Length; i++) na.SetValue(Fix(a.GetValue(i), map, copies), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                copies[v] = nl;
                foreach (var x in (IList)v) nl.Add(Fix(x, map, copies));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                copies[v] = nd;
                foreach (DictionaryEntry x in (IDictionary)v) nd[Fix(x.Key, map, copies)] = Fix(x.Value, map, copies);
                return nd;
            }
            if (!Deep(t)) return v;
            // The deep copy takes every field of the object, including [NonSerialized] and private
            // ones, whereas Unity copies only the fields it serializes and leaves the rest at
            // their constructor values.
            var n = memberwise(v);
            copies[v] = n;
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(Fields)) f.SetValue(n, Fix(f.GetValue(v), map, copies));
            return n;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Child, Operation }
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal Wait wait;
        internal int frame;
        internal double until;
        internal AsyncOperation op;
        internal bool done;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator body)
        {
            if (body == null) throw new NullReferenceException("routine is null");
            if (!mb || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb?.go?.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, body = body };
            all.Add(c);
            Step(c);
            return c;
        }

        static bool Alive(Coroutine c) => !c.done && c.owner && c.owner.go.activeInHierarchy;

        static void Step(Coroutine c)
        {
            object y;
            try
            {
                if (!c.body.MoveNext()) { Finish(c); return; }
                y = c.body.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            c.frame = Time.frames;
            c.op = null;
            switch (y)
            {
                case WaitForSeconds w: c.wait = Coroutine.Wait.Seconds; c.until = Time.now + w.seconds; break;
                case WaitForEndOfFrame _: c.wait = Coroutine.Wait.EndOfFrame; break;
                case Coroutine k: Await(c, k); break;
                case IEnumerator e: Await(c, Start(c.owner, e)); break;
                case AsyncOperation op: c.wait = Coroutine.Wait.Operation; c.op = op; break;
                default: c.wait = Coroutine.Wait.Frame; break;
            }
        }

        static void Await(Coroutine c, Coroutine k)
        {
            if (k == null || k.done) c.wait = Coroutine.Wait.Frame;
            else { c.wait = Coroutine.Wait.Child; k.waiters.Add(c); }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            foreach (var p in c.waiters.ToArray()) if (p.wait == Coroutine.Wait.Child && Alive(p)) Step(p);
            c.waiters.Clear();
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in all.ToArray())
            {
                if (c.done) continue;
                if (!Alive(c)) { c.done = true; continue; }
                bool later = Time.frames > c.frame;
                bool ready = endOfFrame ? c.wait == Coroutine.Wait.EndOfFrame : c.wait switch
                {
                    Coroutine.Wait.Frame => later,
                    Coroutine.Wait.Seconds => later && Time.now >= c.until - 1e-6,
                    Coroutine.Wait.Operation => later && c.op.isDone,
                    _ => false
                };
                if (ready) Step(c);
            }
            all.RemoveAll(c => c.done);
        }

        internal static void Sweep() { foreach (var c in all) if (!c.done && !Alive(c)) c.done = true; }
        internal static void Stop(MonoBehaviour mb, Predicate<Coroutine> which) { foreach (var c in all) if (c.owner == (object)mb && which(c)) c.done = true; }
    }

    public static class Time
    {
        internal static double now, unscaled;
        internal static int frames;
        static float delta;
        internal static void Clear() { now = unscaled = 0; frames = 0; delta = 0; timeScale = 1; }
        internal static void Advance() { frames++; delta = Player.FrameTime * timeScale; now += delta; unscaled += Player.FrameTime; }
        public static float time => (float)now;
        public static float deltaTime => delta;
        /// <summary>
        /// This is not smoothed here; it always equals the current deltaTime.
        /// </summary>
        public static float smoothDeltaTime => delta;
        /// <summary>
        /// This is simulated time, 1/60 s per frame since the last Player.Reset, not the wall clock
        /// that Unity reads.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaled;
        public static float timeScale { get; set; } = 1;
        public static int frameCount => frames;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Queue<(Vector3, bool)> mouseQueue = new Queue<(Vector3, bool)>();
        static Vector3 mouse;
        static bool pressed, down, up;
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0], nextTouches;

        public static void SetMouse(Vector3 position, bool pressed) => mouseQueue.Enqueue((position, pressed));
        public static void PressKey(KeyCode key) => nextKeys.Add(key);
        public static void SetTouches(params Touch[] touches) => nextTouches = touches ?? new Touch[0];

        internal static void Clear()
        {
            mouseQueue.Clear(); mouse = Vector3.zero; pressed = down = up = false;
            keys.Clear(); nextKeys.Clear(); touchList = new Touch[0]; nextTouches = null;
        }

        internal static void NextFrame()
        {
            down = up = false;
            if (mouseQueue.Count > 0)
            {
                var (p, b) = mouseQueue.Dequeue();
                mouse = p; down = b && !pressed; up = !b && pressed; pressed = b;
            }
            keys = nextKeys; nextKeys = new HashSet<KeyCode>();
            if (nextTouches != null) { touchList = nextTouches; nextTouches = null; }
            if (touchList.Length > 0) mouse = touchList[0].position; // the first touch moves the simulated mouse, as on a device
        }

        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Only button 0 is simulated; any other button always reads false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetMouseButton(int button) => button == 0 && pressed;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static int touchCount => touchList.Length;
        public static Touch GetTouch(int index) => touchList[index];
    }
}
