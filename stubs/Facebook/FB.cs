// Stand-in for the Facebook SDK (Facebook.Unity): Init succeeds, login succeeds as one local user,
// Graph API calls answer with an error, share/invite/request dialogs answer cancelled.
// State is cleared on UnityEngine.Player.OnReset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { Texture2D Texture { get; } }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IAppRequestResult : IResult { }

    sealed class Result : ILoginResult, IGraphResult, IShareResult, IAppInviteResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public Texture2D Texture => null;
        public override string ToString() => RawResult;

        internal static Result Cancel()
        {
            var r = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
            r.ResultDictionary["cancelled"] = true;
            return r;
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public DateTime ExpirationTime { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class FB
    {
        const string UserId = "100000000000001", UserName = "Local Player";

        static FB()
        {
            Player.OnReset += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; };
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            // Init completes at once and calls onInitComplete before returning; onHideUnity is
            // never called and authResponse is ignored, whereas the SDK initializes
            // asynchronously.
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// This is empty here, whereas the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // Login happens without a dialog, the permissions are ignored, and the callback runs
            // before this method returns.
            var token = new AccessToken
            {
                TokenString = "local-token-" + UserId,
                UserId = UserId,
                ExpirationTime = new DateTime(2099, 12, 31, 0, 0, 0, DateTimeKind.Utc)
            };
            AccessToken.CurrentAccessToken = token;
            Debug.Log("Facebook: login as " + UserName + " (" + UserId + ")");
            var r = new Result { AccessToken = token, RawResult = "{\"user_id\":\"" + UserId + "\",\"access_token\":\"" + token.TokenString + "\"}" };
            r.ResultDictionary["user_id"] = UserId;
            r.ResultDictionary["access_token"] = token.TokenString;
            callback?.Invoke(r);
        }

        public static void LogOut()
        {
            if (IsLoggedIn) Debug.Log("Facebook: logout");
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            const string err = "Graph API not available offline";
            Debug.Log("Facebook: graph request " + query + " failed (offline)");
            callback?.Invoke(new Result { Error = err, RawResult = "{\"error\":\"" + err + "\"}" });
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("Facebook: share dialog \"" + linkName + "\" closed (cancelled)");
            callback?.Invoke(Result.Cancel());
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Debug.Log("Facebook: request dialog \"" + message + "\" closed (cancelled)");
            callback?.Invoke(Result.Cancel());
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Debug.Log("Facebook: invite dialog " + appLinkUrl + " closed (cancelled)");
                callback?.Invoke(Result.Cancel());
            }
        }
    }
}
