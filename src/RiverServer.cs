using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook.MiniJSON;

/// <summary>
/// Client of the game's server: version check (with the server time), cloud sync and analytics.
/// The base URL comes from the RIVER_SERVER_URL setting; without it every request fails at once
/// with the error "offline", and callbacks still run with that error.
/// </summary>
public class RiverServer : Singleton<RiverServer>
{
    public const string Offline = "offline";

    public event Action<string, string> OnEventCognitoSync;

    bool isGetVersionDone = false;
    string jsonDataFromServer;

    public bool IsGetVersionDone { get { return isGetVersionDone; } }

    static string BaseUrl()
    {
        string url = Environment.GetEnvironmentVariable("RIVER_SERVER_URL");
        if (string.IsNullOrEmpty(url)) return null;
        return url.EndsWith("/") ? url : url + "/";
    }

    /// <summary>
    /// GET /version. On success the answer is kept for GetJSONDataFromServer and its "Time" is
    /// handed to TimeManager; on failure the check stays not done so a later title visit retries.
    /// </summary>
    public IEnumerator WaitGetVersion()
    {
        jsonDataFromServer = null;
        string url = BaseUrl();
        if (url == null) yield break;

        WWW www = new WWW(url + "version");
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            RiverLogger.Log("WaitGetVersion::error = " + www.error);
            yield break;
        }
        jsonDataFromServer = www.text;
        isGetVersionDone = true;

        var dict = Json.Deserialize(jsonDataFromServer) as Dictionary<string, object>;
        object time;
        if (dict != null && dict.TryGetValue("Time", out time) && time is string)
            Singleton<TimeManager>.Instance.OnGetServerTimeAsync((string)time);
    }

    public string GetJSONDataFromServer()
    {
        return jsonDataFromServer;
    }

    /// <summary>
    /// POST /sync with Dataset's request; OnEventCognitoSync gets (null, answer) or (error, null).
    /// </summary>
    public void WaitCognitoSync(string body)
    {
        StartCoroutine(Post("sync", body, RaiseCognitoSync));
    }

    void RaiseCognitoSync(string error, string data)
    {
        if (OnEventCognitoSync != null)
            OnEventCognitoSync(error, data);
    }

    IEnumerator Post(string route, string body, Action<string, string> done)
    {
        string url = BaseUrl();
        if (url == null)
        {
            if (done != null) done(Offline, null);
            yield break;
        }

        var headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");
        WWW www = new WWW(url + route, Encoding.UTF8.GetBytes(body), headers);
        yield return www;

        if (done == null) yield break;
        if (string.IsNullOrEmpty(www.error)) done(null, www.text);
        else done(www.error, null);
    }

    // Analytics: each call is one POST /log.
    void SendLog(Dictionary<string, object> log)
    {
        if (BaseUrl() == null) return;
        StartCoroutine(Post("log", Json.Serialize(log), null));
    }

    public void LogScreen(string screen)
    {
        SendLog(new Dictionary<string, object> { { "Type", "screen" }, { "Screen", screen } });
    }

    public void LogEvent(string category, string action, string label = null, long value = 0)
    {
        SendLog(new Dictionary<string, object> { { "Type", "event" }, { "Category", category }, { "Action", action }, { "Label", label }, { "Value", value } });
    }

    public void LogEvent(string category, string action, string label, string value)
    {
        SendLog(new Dictionary<string, object> { { "Type", "event" }, { "Category", category }, { "Action", action }, { "Label", label }, { "Value", value } });
    }

    public void UserTracking(string category, string key, string value)
    {
        SendLog(new Dictionary<string, object> { { "Type", "tracking" }, { "Category", category }, { "Key", key }, { "Value", value } });
    }

    public void LogTransaction(string itemId, string affiliation, double price, double tax = 0.0, double shipping = 0.0)
    {
        SendLog(new Dictionary<string, object> { { "Type", "transaction" }, { "ItemId", itemId }, { "Affiliation", affiliation }, { "Price", Math.Round(price, 2) }, { "Tax", tax }, { "Shipping", shipping } });
    }
}
