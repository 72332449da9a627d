// Stand-in for Unity's engine (UnityEngine): Application, Debug, PlayerPrefs (a file under persistentDataPath), Resources,
// Screen, SystemInfo, assets (TextAsset, Sprite, Texture2D, Font, Material, AudioClip), components without rendering
// (Animator, AudioSource, Camera, Renderer, TextMesh, Rigidbody2D), GUI, Gizmos.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "";
        public static string bundleIdentifier { get; set; } = "";
        /// <summary>
        /// Platform and reachability are fixed values. Unity reports the real platform and network
        /// state.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath { get; internal set; }
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        /// <summary>
        /// The address is only printed to the console, where Unity would open it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
        /// <summary>
        /// Quit sets the quit flag and broadcasts OnApplicationQuit once, and later calls return at
        /// once while Player.QuitRequested stays set. Unlike Unity, it does not end the process
        /// here.
        /// </summary>
        public static void Quit()
        {
            if (Player.QuitRequested) return;
            Player.QuitRequested = true;
            World.Broadcast("OnApplicationQuit");
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception)
        {
            // Besides printing, the exception is added to Player.Exceptions, and only the first
            // line of its stack trace is printed.
            Player.Exceptions.Add(exception);
            var frame = exception.StackTrace?.Split('\n')[0].Trim();
            Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message + (frame != null ? " " + frame : ""));
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, false).ToString();
    }

    public static class PlayerPrefs
    {
        class Data
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
        static Data data = new Data();
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
        static string FilePath => Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load()
        {
            var f = FilePath;
            data = f != null && File.Exists(f) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(f), options) : new Data();
        }
        public static void Save()
        {
            var f = FilePath;
            if (f != null) File.WriteAllText(f, JsonSerializer.Serialize(data, options));
        }
        static void Remove(string key) { data.Ints.Remove(key); data.Floats.Remove(key); data.Strings.Remove(key); }
        /// <summary>
        /// Every setter writes the whole JSON file at once, whereas Unity writes to disk on Save or
        /// on quit.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); data.Ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); data.Floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); data.Strings[key] = value ?? ""; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => data.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => data.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => data.Strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => data.Ints.ContainsKey(key) || data.Floats.ContainsKey(key) || data.Strings.ContainsKey(key);
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll() { data = new Data(); Save(); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(), files = new Dictionary<string, Object>();
        public static void Register(string path, Object asset) => registered[path] = asset;
        internal static void Clear() { registered.Clear(); files.Clear(); }

        /// <summary>
        /// The lookup goes to registered assets first, then cached file loads, then a Resources
        /// folder next to the program. A file whose name without extension matches is read as a
        /// TextAsset whatever its kind, while Unity gives the asset's own type.
        /// </summary>
        public static Object Load(string path)
        {
            if (registered.TryGetValue(path, out var o) || files.TryGetValue(path, out o)) return o;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var name = Path.GetFileName(path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                    if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"))
                        return files[path] = new TextAsset(File.ReadAllBytes(f)) { name = name };
            return null;
        }
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
    }

    public static class Screen
    {
        public static int width => 720;
        public static int height => 1280;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Linux PC";
        public static string operatingSystem => "Linux";
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public class Texture2D : Object { }
    public class Material : Object { }
    public class Font : Object { public Material material { get; set; } = new Material(); }
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object { }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        /// <summary>
        /// The texture and pivot are ignored, and only the rect is kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, name = "Sprite" };
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Rigidbody2D : Component
    {
        public float gravityScale { get; set; } = 1;
        /// <summary>
        /// The body is empty, so no force is applied.
        /// </summary>
        public void AddRelativeForce(Vector2 force) { }
    }

    // No clips play: parameters are kept (a set trigger reads true through GetBool until ResetTrigger) and Play keeps the state name.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        string state = "";
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }
    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string s) { state = s; }
        public bool IsName(string name) => state == name;
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool isPlaying => playing && enabled && gameObject.activeInHierarchy;
        public void Play() => playing = clip != null;
        public void Stop() => playing = false;
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        /// <summary>
        /// The position comes back unchanged, with none of Unity's camera projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class GUIStyleState { public Color textColor { get; set; } = Color.black; }
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }
    public static class GUI
    {
        /// <summary>The text of the last GUI.Label call (non-Unity, for tests).</summary>
        public static string LastLabel { get; set; }
        /// <summary>
        /// Nothing is drawn; the label text is only stored in LastLabel.
        /// </summary>
        public static void Label(Rect position, string text) => LastLabel = text;
        public static void Label(Rect position, string text, GUIStyle style) => LastLabel = text;
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
