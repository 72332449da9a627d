/*
 * Keeps a set of string records in ObscuredPrefs and syncs them with a server as JSON, keeping
 * separate sync counters and identity ids for Facebook-logged-in and guest play. SynchronizeAsync
 * builds a request from the stored identity, the current counter and every whitelisted key that
 * has a value, and hands it to RiverServer.WaitCognitoSync. UpdateRecords applies a response: it
 * writes back whitelisted records, stores the returned counter and stores the returned identity.
 * FB.IsLoggedIn, read at each call, decides which counter and which identity a call reads or
 * writes.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Dataset {

    /// <summary>
    /// Whitelist of record keys: only these are sent as RecordPatches, and only these are accepted
    /// from a response.
    /// </summary>
    List<string> Keys = new List<string> ();

    /// <summary>
    /// Kept apart so guest and Facebook sessions each send and store their own count; FB.IsLoggedIn
    /// at call time picks one.
    /// </summary>
    long GuestSyncCount;
    long FBSyncCount;

    const string prefsGuestDatasetSyncCount = "prefsGuestDatasetSyncCount";
    const string prefsFBDatasetSyncCount    = "prefsFBDatasetSyncCount";

    const string prefsGuestIdentity = "prefsGuestIdentity";
    const string prefsFBIdentity    = "prefsFBIdentity";

    public Dataset(List<string> keys) {
        Keys = keys;
        // On first run neither pref exists, Get returns null, and Convert.ToInt64 of a null string
        // gives 0, so both counters start at 0.
        GuestSyncCount = Convert.ToInt64( Get ( prefsGuestDatasetSyncCount ) );
        FBSyncCount = Convert.ToInt64( Get ( prefsFBDatasetSyncCount ) );
    }

    /// <summary>
    /// Sets and persists both counters to the same value, whereas UpdateRecords only touches the
    /// one for the current login state.
    /// </summary>
    public void SyncCountSetting ( long syncCount ) {
        FBSyncCount = syncCount;
        Put(prefsFBDatasetSyncCount, FBSyncCount.ToString());
        GuestSyncCount = syncCount;
        Put(prefsGuestDatasetSyncCount, GuestSyncCount.ToString());
        
        RiverLogger.Log("SyncCountSetting:: syncCount = " + syncCount );
    }

    public void WipeData() {
        // Clears ObscuredPrefs as a whole, not just the Keys list, so the stored counters and
        // identity ids are removed too.
        ObscuredPrefs.DeleteAll();
    }

    public void Put ( string key , string value ) {
        ObscuredPrefs.SetString(key, value);
    }

    /// <summary>
    /// Returns null rather than an empty string for a missing key, so callers can tell absent from
    /// empty.
    /// </summary>
    public string Get ( string key ) {
        if( ObscuredPrefs.HasKey(key) ) {
            return ObscuredPrefs.GetString(key);
        }
        return null;
    }

    public void SynchronizeAsync () {
        Dictionary<string , object> req = new Dictionary<string, object>();
        req.Add("IdentityId", GetIdentityId());
        req.Add("IdentityPoolId", CognitoManager.IdentityPoolId);
        // The access token is only sent while logged in to Facebook; a guest request carries just
        // the identity and pool ids.
        if ( FB.IsLoggedIn ) req.Add("Token", AccessToken.CurrentAccessToken.TokenString);
        
        Dictionary<string , object> Dataset = new Dictionary<string, object>();
        if ( FB.IsLoggedIn ) Dataset.Add("DatasetSyncCount", FBSyncCount);
        else Dataset.Add("DatasetSyncCount", GuestSyncCount);
        Dataset.Add("Name", "UserInfo");
        // Keys that were never stored are left out of the patch rather than sent as empty values.
        Dataset.Add("RecordPatches", ActiveRecords());
        req.Add("Dataset", Dataset);

        RiverServer.Instance.WaitCognitoSync ( Json.Serialize(req) );
    }

    public Dictionary<string, string> ActiveRecords () {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        for(int i=0; i<Keys.Count; i++) {
            if( ObscuredPrefs.HasKey( Keys[i] ) ) {
                // Dictionary.Add throws on a repeated key, so a name listed twice in Keys makes
                // this throw once that key has a value.
                dic.Add( Keys[i] , ObscuredPrefs.GetString( Keys[i] ) );
            }
        }
        return dic;
    }

    public void UpdateRecords (string data) {
        var responseDic = Json.Deserialize(data) as Dictionary<string, object>;

        object recordres;
        // A response without "Records" skips this step; the counter and identity are still applied
        // below.
        if ( responseDic.TryGetValue("Records", out recordres) ) {
            var recordDic = (List<object>)recordres;
            for(int i=0 ; i<recordDic.Count ; i++){
                var datas = recordDic[i] as Dictionary<string, object>;
                string key = (string)datas["Key"];
                // Server records whose key is not in Keys are dropped, so the server cannot add
                // new local prefs.
                if ( Keys.Contains(key) ) {
                    Put( key , (string)datas["Value"] );
                }
            }
        }

        object dsCount;
        if ( responseDic.TryGetValue("DatasetSyncCount", out dsCount) ) {
            // For example, a response count of 5 while logged in sets FBSyncCount to 5 and saves
            // it under the Facebook pref; the guest counter stays as it was.
            if ( FB.IsLoggedIn ) {
                FBSyncCount = Convert.ToInt32(dsCount);
                Put(prefsFBDatasetSyncCount, FBSyncCount.ToString());
            } else {
                GuestSyncCount = Convert.ToInt32(dsCount);
                Put(prefsGuestDatasetSyncCount, GuestSyncCount.ToString());
            }
        }

        object identityId;
        if ( responseDic.TryGetValue("IdentityId", out identityId) ) {
            SetIdentityId( (string)identityId );
        }
    }


    // Identity
    public string GetIdentityId () {
        // Reads the identity for the current login state; when none is stored, the empty string is
        // what SynchronizeAsync sends as IdentityId.
        string id = null;
        if(FB.IsLoggedIn) id = Get( prefsFBIdentity );
        else id = Get( prefsGuestIdentity );

        if( !string.IsNullOrEmpty(id) ) {
            return id;
        }
        return string.Empty;
    }

    /// <summary>
    /// Stores under the current login state, so an id returned during a guest session never
    /// overwrites the Facebook one.
    /// </summary>
    public void SetIdentityId (string identityId) {
        if(FB.IsLoggedIn) {
            Put(prefsFBIdentity, identityId);
        } else {
            Put(prefsGuestIdentity, identityId);
        }
    }

}
