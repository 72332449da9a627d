// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are builders registered by the host; loads happen at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name => SceneManager.scenes.TryGetValue(buildIndex, out var s) ? s.name : "";
        public int buildIndex => handle - 1;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        internal static readonly List<int> loaded = new List<int>();
        internal static int active = -1;
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> pending = new List<(int, LoadSceneMode, AsyncOperation)>();

        public static void Register(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        internal static void Clear() { scenes.Clear(); loaded.Clear(); pending.Clear(); active = -1; }

        static int Index(string name)
        {
            foreach (var s in scenes) if (s.Value.name == name) return s.Key;
            return -1;
        }

        static AsyncOperation Queue(int index, LoadSceneMode mode, bool async)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = async ? new AsyncOperation() : null;
            pending.Add((index, mode, op));
            return op;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, mode, false);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Index(sceneName), mode, false);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, mode, true);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Index(sceneName), mode, true);
        public static Scene GetActiveScene() => new Scene { handle = active + 1 };

        public static bool UnloadScene(string sceneName) => UnloadScene(Index(sceneName));
        public static bool UnloadScene(int sceneBuildIndex)
        {
            if (!loaded.Remove(sceneBuildIndex)) return false;
            foreach (var g in World.objects.ToArray())
                if (!g.destroyed && g.tr.par == null && g.scene == sceneBuildIndex && !g.kept && !g.IsAsset) World.DestroyNow(g);
            if (active == sceneBuildIndex) active = loaded.Count > 0 ? loaded[0] : -1;
            return true;
        }

        // End of frame: a plain load happens now; an async one reaches 0.9 and then waits for allowSceneActivation.
        internal static void Process()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null)
                {
                    // Progress jumps straight to 0.9 at the first end of frame, rather than rising
                    // while the scene loads as Unity's does.
                    if (p.op.progress < 0.9f) p.op.progress = 0.9f;
                    if (!p.op.allowSceneActivation) continue;
                }
                pending.Remove(p);
                Load(p.index, p.mode);
                if (p.op != null) { p.op.progress = 1; p.op.isDone = true; }
            }
        }

        static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in World.objects.ToArray())
                    if (!g.destroyed && g.tr.par == null && !g.kept && !g.IsAsset) World.DestroyNow(g);
                loaded.Clear();
            }
            loaded.Add(index);
            if (mode == LoadSceneMode.Single || active < 0) active = index;
            World.Build(index, scenes[index].build);
        }
    }
}
