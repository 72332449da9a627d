// Stand-in for Unity's engine (UnityEngine): WWW (real HTTP through one HttpClient, polled by the player loop),
// the Android bridge (a device that records the calls it gets) and Social (the platform GooglePlayGames installs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        internal static readonly List<Task> inFlight = new List<Task>();
        readonly Task<(byte[] body, string error)> task;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Fetch(url, postData, headers);
            lock (inFlight) inFlight.Add(task);
        }

        static async Task<(byte[], string)> Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (var resp = await http.SendAsync(req).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    return (body, resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase);
                }
            }
            catch (Exception e) { return (new byte[0], e.InnerException?.Message ?? e.Message); }
        }

        // Non-Unity: blocks until every request in flight has answered (so a simulated run does not outpace the network).
        internal static bool WaitAll(int timeoutMs)
        {
            Task[] tasks;
            lock (inFlight) { inFlight.RemoveAll(t => t.IsCompleted); tasks = inFlight.ToArray(); }
            return tasks.Length == 0 || Task.WaitAll(tasks, timeoutMs);
        }

        public string url { get; }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !task.IsCompleted;
        public string error => task.IsCompleted ? task.Result.error : null;
        public byte[] bytes => task.IsCompleted ? task.Result.body : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        /// <summary>
        /// Dispose does nothing here, so a running request is neither aborted nor released; Unity's
        /// WWW aborts it.
        /// </summary>
        public void Dispose() { }
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Every call the device got (non-Unity, for tests), e.g. "android.content.Intent.setType(text/plain)".</summary>
        public static readonly List<string> Calls = new List<string>();
        readonly string what;
        public AndroidJavaObject(string className, params object[] args) { what = className; Record("new", args); }
        internal AndroidJavaObject(string name, bool _) { what = name; }

        protected object Answer(Type t, string member, object[] args)
        {
            Record(member, args);
            if (member == "startActivity") Console.WriteLine("Android " + member + " " + string.Join(" ", args.Select(Show)));
            // Calls get made-up answers: a string call returns the member name, an object call
            // returns a new recording object named after the call path (null for
            // getLaunchIntentForPackage), and a value-type call returns its default; Unity returns
            // what the Java side answers.
            if (t == typeof(string)) return member;
            if (t == typeof(AndroidJavaObject) && member != "getLaunchIntentForPackage") return new AndroidJavaObject(what + "." + member, false);
            return t.IsValueType && t != typeof(void) ? Activator.CreateInstance(t) : null;
        }
        void Record(string member, object[] args) => Calls.Add(what + "." + member + "(" + string.Join(", ", args.Select(Show)) + ")");
        static string Show(object a) => a?.ToString() ?? "null";

        public void Call(string methodName, params object[] args) => Answer(typeof(void), methodName, args);
        public T Call<T>(string methodName, params object[] args) => (T)Answer(typeof(T), methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => (T)Answer(typeof(T), methodName, args);
        public T GetStatic<T>(string fieldName) => (T)Answer(typeof(T), fieldName, new object[0]);
        public override string ToString() => what;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false) { }
    }

    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser => Active?.localUser;
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active?.ReportProgress(achievementID, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Active?.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Active?.ShowAchievementsUI();

        // Unity's default platform off mobile: one local user, authenticating always succeeds.
        internal sealed class Local : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser => this;
            public string userName => "Local User";
            public string id => "0";
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(authenticated);
            public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(authenticated);
            public void ShowAchievementsUI() { }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}
