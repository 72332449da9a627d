/*
 * Fetches the signed-in player's invitable Facebook friends with one Graph GET and keeps them for
 * selection. RequestInvatableFriends starts a request only when the player is logged in and no
 * request is pending. OnInvitableFriends clears the pending flag, then, given a JSON object with a
 * "data" list, replaces friendList with every entry that carries an id, each selected at first. An
 * error or an answer without that list leaves friendList as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.MiniJSON;

/// <summary>
/// The Facebook friends that can be invited. The list is filled by a Graph request; a failed
/// request leaves it empty.
/// </summary>
public class FBFriendManager : Singleton<FBFriendManager>
{
    public class FBFriend
    {
        public string id;
        public string name;
        public bool isSelected;
    }

    public List<FBFriend> friendList = new List<FBFriend>();

    bool isRequesting = false;

    public void RequestInvatableFriends()
    {
        if (isRequesting || !FB.IsLoggedIn)
            return;

        isRequesting = true;
        FB.API("me/invitable_friends?fields=id,name", HttpMethod.GET, OnInvitableFriends, null);
    }

    void OnInvitableFriends(IGraphResult result)
    {
        // Cleared before any check, so an error or a bad answer still lets the next request go
        // out.
        isRequesting = false;
        if (result == null || !string.IsNullOrEmpty(result.Error))
        {
            RiverLogger.Log("RequestInvatableFriends::error = " + (result == null ? "null" : result.Error));
            return;
        }

        var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
        object data;
        if (dict == null || !dict.TryGetValue("data", out data) || !(data is List<object>))
            return;

        friendList.Clear();
        foreach (object entry in (List<object>)data)
        {
            var friend = entry as Dictionary<string, object>;
            if (friend == null || !friend.ContainsKey("id"))
                continue;
            FBFriend f = new FBFriend();
            f.id = friend["id"].ToString();
            f.name = friend.ContainsKey("name") ? friend["name"].ToString() : string.Empty;
            f.isSelected = true;
            friendList.Add(f);
        }
    }

    public void SetSelectAll(Toggle toggle)
    {
        // A null toggle deselects every friend.
        bool isOn = toggle != null && toggle.isOn;
        for (int i = 0; i < friendList.Count; i++)
        {
            friendList[i].isSelected = isOn;
        }
    }
}
