using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using System;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Amazon;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync.SyncManager;
using CodeStage.AntiCheat.ObscuredTypes;

public class CognitoManager : Singleton<CognitoManager> {

    private const string keyIdentity = "keyIdentity";
    private const string keyHearts = "keyHearts";
    private const string keyJewels = "keyJewels";
    private const string keyItems = "keyItems";
    private const string keyCleardStage = "keyCleardStage";
    private const string keyStages = "keyStages";
    private const string keyPlatform = "keyPlatform";
    private const string keyFbid = "keyFbid";
    private const string keyStarterPack = "keyStarterPack";
    private const string keyAchievement = "keyAchievement";
    private const string keyLimitScore = "keyLimitScore";

    private class UserData {
        public string id = string.Empty;
        public string fbid = string.Empty;
        public int jewels;
        public int hearts = TimeManager.FullLifeCount;
        public int cleardStage;
        public int startStage;
        public Dictionary<string, int> items;
        public Dictionary<int, StageData> stages;
    }

    public class Helper {
        public string title { get; set; }
        public string description { get; set; }
        public int price { get; set; }
        public int value { get; set; }
        public int unlockLevel { get; set; }
        public int spriteID { get; set; }
    }

    public class StageData {
        public bool isOpened;
        public int score;
        public int star;

        public override string ToString() {
            return Json.Serialize(new Dictionary<string, string>() {
                { "isopen", isOpened.ToString() },
                { "score", score.ToString() },
                { "star", star.ToString() }
            });
        }
    }

    class StageInfoBinder : SerializationBinder {
        public override Type BindToType(string assemblyName, string typeName) {
            if (typeName == typeof(List<StageInfo>).FullName)
                return typeof(List<StageInfo>);

            var gameAssembly = typeof(StageInfo).Assembly;
            if (new System.Reflection.AssemblyName(assemblyName).Name == gameAssembly.GetName().Name) {
                var type = gameAssembly.GetType(typeName);
                if (type != null)
                    return type;
            }

            throw new SerializationException("Unexpected type in stage data: " + typeName);
        }
    }

    /* *******
     * key
     */
    public readonly static string key_item_spoon = "item_spoon";
    public readonly static string key_item_cane = "item_cane";
    public readonly static string key_item_pudding = "item_pudding";
    public readonly static string key_item_plus1 = "item_plus1";
    public readonly static string key_extra_5moves = "key_extra_5moves";

    /* *******
     * AWS
     */
    public static string IdentityPoolId = "us-east-1:00000000-0000-0000-0000-000000000000";
    string _Region = RegionEndpoint.USEast1.SystemName;
    public RegionEndpoint Region { get { return RegionEndpoint.GetBySystemName(_Region); } }

    string provideName = "graph.facebook.com";

    CognitoAWSCredentials _credentials;
    public CognitoAWSCredentials Credentials {
        get {
            if (_credentials == null) {
                _credentials = new CognitoAWSCredentials(IdentityPoolId, Region);
            }
            return _credentials;
        }
    }

    CognitoSyncManager _syncManager;
    CognitoSyncManager SyncManager {
        get {
            if (_syncManager == null)
                _syncManager = new CognitoSyncManager(Credentials, new Amazon.CognitoSync.AmazonCognitoSyncConfig { RegionEndpoint = Region });

            return _syncManager;
        }
    }

    public int numMigrationVersion = 5;

    public void Init() {
        UnityInitializer.AttachToGameObject(gameObject);

        isSyncDone = true;

        cognitoDataSet = new Dataset(Keys);

        MigrationForNewSync();

        RiverServer.Instance.OnEventCognitoSync += HandleSyncSuccess;
        SynctoCognitoLoad(false);
    }

    void MigrationForNewSync() {
        RiverLogger.Log("MigrationForNewSync::Start");
        try {
            Amazon.CognitoSync.SyncManager.Dataset dataSet = SyncManager.OpenOrCreateDataset("UserInfo");
           
            //이전 동기화 정책을 이용한 이력이 있으면 마이그레이션을 진행한다.
            IDictionary<string, string> map = dataSet.ActiveRecords;
            RiverLogger.Log("MigrationForNewSync::old Data Exist ? = " + map.Count);
            if (map.Count > 0) {
                //이전 동기화 정책에 따르면 전 Key가 Cloud이력을 가지지 않았으면 dataset는 호라성성된 적이 없었다.
                //즉 Key가 local에는 기록이 되어 있지만 Cloud에는 기록이 없는 데이터인지 체크하여야 한다.
                //이때 local, cloud이력이 없는 key는 모두 마이그레이션 대상에서 제외한다. 그렇지 않으면 오래된 정보로 갱신될수 있기 때문이다.
                //즉, cloud, local key count는 운영정책에 따라 틀어질 수 있으므로 유의해야 한다.
                long syncCount = 0;
                foreach (var key in Keys) {
                    if (map.ContainsKey(key)) {
                        RiverLogger.Log("MigrationForNewSync::[key, " + key + "], [value, " + dataSet.Get(key));
                        cognitoDataSet.Put(key, dataSet.Get(key));
                        var record = dataSet.GetRecord(key);
                        if (record.SyncCount > syncCount)
                            syncCount = record.SyncCount;
                    }
                }
                cognitoDataSet.SyncCountSetting(syncCount);
                int count = GetCognitoDataInt(keyHearts, TimeManager.FullLifeCount);
                if (count < TimeManager.FullLifeCount) {
                    cognitoDataSet.Put(keyHearts, TimeManager.FullLifeCount.ToString());
                }

                RiverLogger.Log("MigrationForNewSync::maxSyncCount = " + syncCount);
                // Identity Migration
                if (ObscuredPrefs.HasKey(keyIdentity)) {
                    var identityId = ObscuredPrefs.GetString(keyIdentity);
                    cognitoDataSet.SetIdentityId(identityId);
                    ObscuredPrefs.DeleteKey(keyIdentity);
                }
                dataSet.Delete();
                ObscuredPrefs.Save();
            }
        }
        catch (Exception) { }
    }

    public void FacebookLoginToCognito() {
        if (FB.IsLoggedIn) {
            Credentials.AddLogin(provideName, AccessToken.CurrentAccessToken.TokenString);

            RiverLogger.Log("AccessToken.CurrentAccessToken.TokenString present = " + !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString));
            RiverLogger.Log("AccessToken.CurrentAccessToken.ExpirationTime = " + AccessToken.CurrentAccessToken.ExpirationTime.ToString());

            SetFBLoginId(AccessToken.CurrentAccessToken.UserId);
        }
        else {
            SetFBLoginId("Guest");
        }
    }

    public void FacebookLogoutToCognito() {
        RiverLogger.Log("FacebookLoouttoCognito = " + FB.IsLoggedIn);
        SetFBLoginId("Guest");
    }

    public void MigrationFromPastData1ToRecent() {
        RiverLogger.Log("MigrationFromPastData..........");
        int hearts = TimeManager.FullLifeCount;
        this.SetHearts(hearts);

        int stage = ObscuredPrefs.GetInt(keyCurrentStage);
        this.SetClearStage(stage);

        // 스테이지 정보 마이그레이션
        List<StageInfo> mystages = new List<StageInfo> ();
        string stageData = ObscuredPrefs.GetString("StageData");
        if (!string.IsNullOrEmpty(stageData)) {
            BinaryFormatter bft = new BinaryFormatter();
            bft.Binder = new StageInfoBinder();
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(stageData));
            mystages = (List<StageInfo>)bft.Deserialize(ms);

            for (int i=0; i< mystages.Count; i++) {
                userData.stages[i].isOpened = mystages[i].isOpened;
                userData.stages[i].star = mystages[i].star;
                userData.stages[i].score = mystages[i].score;
            }

            if (stage < MaxStage)
                userData.stages[stage].isOpened = true;
            SaveStageAll();
        }

        AddSetJewel(30);
    }

    void MigrationFromPastData2ToRecent() {
        int stage = ObscuredPrefs.GetInt(keyCurrentStage);
        if (stage < MaxStage) {
            userData.stages[stage].isOpened = true;
            SaveStageAll();
        }

        AddSetJewel(30);
    }

    void MigrationFromPastData3ToRecent() {
        AddSetJewel(30);
    }

    void AddSetJewel(int addjewels) {
        int jewel = GetJewels();
        jewel += addjewels;
        SetJewels(jewel);
    }

    List<string> Keys = new List<string> {
        keyJewels,
        keyItems,
        keyCleardStage,
        keyStages,
        keyPlatform,
        keyFbid,
        keyStarterPack,
        keyAchievement,
        keyLimitScore
    };

    List<string> list_key_item = new List<string> {
        key_item_spoon,
        key_item_cane,
        key_item_pudding,
        key_item_plus1
    };

    UserData userData = new UserData();

    public int GetScoreLevel() {
        if (userData.stages == null)
            return 0;

        int stagecount = userData.stages.Count;
        int level = 0;

        for (int i = 0; i < stagecount; i++) {
            var info = userData.stages[i];
            if (!info.isOpened)
                break;
            level = i;
        }

        return level + 1;
    }

    public int GetScoreStars() {
        if (userData.stages == null)
            return 0;

        int stagecount = userData.stages.Count;
        int star = 0;

        for (int i = 0; i < stagecount; i++) {
            var info = userData.stages[i];
            if (info.isOpened) {
                star += info.star;
            }
            else
                break;
        }

        return star;
    }

    public int GetPriceOfHeart(string key) {
        return HeartPriceList[key].price;
    }

    public int GetValueOfHeart(string key) {
        return HeartPriceList[key].values;
    }

    public int GetValueOfExtra(string key) {
        return ExtraPriceList[key].values;
    }

    public int GetPriceOfExtra(string key) {
        return ExtraPriceList[key].price;
    }

    public bool IsSyncDone { get { return isSyncDone; } }
    bool isSyncDone = true;

    public bool IsTitleToSelect { get { return isTitleToSelect; } set { isTitleToSelect = value; } }
    bool isTitleToSelect = true;

    public void WipeDate() {
    }

    Dataset cognitoDataSet;

    public void StartSynctoCognito() {
        RiverLogger.Log("StartSynctoCognito::Start...");
        isSyncDone = false;
        pre_time = (long)Time.realtimeSinceStartup;
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            isSyncDone = true;
        } else {
            cognitoDataSet.SynchronizeAsync();
        }
    }

    public Dictionary<string, string> GetUserDataPacking() {
        Dictionary<string, string> userSaveData = new Dictionary<string, string>();

        userSaveData.Add("id", userData.id);
        userSaveData.Add("hearts", userData.hearts.ToString());
        userSaveData.Add("items", Json.Serialize(userData.items));
        userSaveData.Add("stages", GetStageInfoToString());

        return userSaveData;
    }

    int GetCognitoDataInt(string key, int defaultvalue) {
        var val = cognitoDataSet.Get(key);
        return string.IsNullOrEmpty(val) ? defaultvalue : Convert.ToInt32(val);
    }

    public void SynctoCognitoLoad(bool bSetStartStage) {
        RiverLogger.Log("=================== InitializeUserData");
        RiverLogger.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
        if (FB.IsLoggedIn) {
            RiverLogger.Log("FB.AccessToken present = " + !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString));
            RiverLogger.Log("FB.AccessTokenExpiresAt = " + AccessToken.CurrentAccessToken.ExpirationTime);
        }

        // ========= init userData
        // Hearts
        SetHearts(GetCognitoDataInt(keyHearts, TimeManager.FullLifeCount));  
        // Jewels
        SetJewels(GetCognitoDataInt(keyJewels, 10));  

        // items 
        var items = cognitoDataSet.Get(keyItems);
        Dictionary<string, object> dic = string.IsNullOrEmpty(items) ? null : Json.Deserialize(items) as Dictionary<string, object>;
        userData.items = new Dictionary<string, int>();
        if (dic == null) {
            for (int i = 0; i < list_key_item.Count; i++) {
                userData.items[list_key_item[i]] = 2;
            }
        } else {
            for (int i = 0; i < list_key_item.Count; i++) {
                userData.items[list_key_item[i]] = Convert.ToInt32(dic[list_key_item[i]]);
            }
        }

        // cleared stage
        items = cognitoDataSet.Get(keyCleardStage);
        userData.cleardStage = string.IsNullOrEmpty(items) ? 0 : Convert.ToInt32(items);

        // stages
        items = cognitoDataSet.Get(keyStages);
        userData.stages = new Dictionary<int, StageData>();
        if (!string.IsNullOrEmpty(items)) {
            userData.stages = DecompressStageData(items);
            InitStages();
        } else {
            InitStages();
            SaveStageAll();
        }

        int startFirst = ObscuredPrefs.GetInt(keyFirstStart);

        switch (startFirst) {
            case 1:
                ObscuredPrefs.SetInt(keyFirstStart, numMigrationVersion);
                MigrationFromPastData1ToRecent();
                break;
            case 2:
                ObscuredPrefs.SetInt(keyFirstStart, numMigrationVersion);
                MigrationFromPastData2ToRecent();
                break;
            case 3:
                ObscuredPrefs.SetInt(keyFirstStart, numMigrationVersion);
                MigrationFromPastData3ToRecent();
                break;
        }

        // start stage
        if (bSetStartStage)
            userData.startStage = GetInitStartStage();

        var achievements = GetAchievements();
        Singleton<AchievementsManager>.Instance.Init(achievements);
        if (FB.IsLoggedIn)
            Singleton<AchievementsManager>.Instance.RegisterEvent(AchievementType.facebook_login, 1);
    }

    public string GetUserID() {
        return cognitoDataSet.GetIdentityId();
    }

    public void SetPlatform() {
        var platform = cognitoDataSet.Get(keyPlatform);
        if (!Application.platform.ToString().Equals(platform))
            cognitoDataSet.Put(keyPlatform, Application.platform.ToString());
    }

    public void SetStartPack(string value) {
        cognitoDataSet.Put(keyStarterPack, value);
    }

    public bool GetIsStartPackPurchased() {
#if UNITY_EDITOR
        return false;
#endif
        var check = cognitoDataSet.Get(keyStarterPack);
        if ("purchased".Equals(check))
            return true;
        return false;
    }

    public void SetHearts(int hearts) {
        RiverLogger.Log("SetHearts = " + hearts);
        if (hearts != userData.hearts) {
            userData.hearts = hearts;
            cognitoDataSet.Put(keyHearts, userData.hearts.ToString());
        }
    }

    public int GetHearts() {
        return userData.hearts;
    }

    public void SetJewels(int jewels) {
        RiverLogger.Log("SetJewels = " + jewels);

        if (jewels != userData.jewels) {
            userData.jewels = jewels;
            cognitoDataSet.Put(keyJewels, userData.jewels.ToString());
        }
    }

    public int GetJewels() {
        return userData.jewels;
    }

    public int GetItemSpriteID(string itemKey) {
        if (BoosterItemInfo.ContainsKey(itemKey)) {
            return BoosterItemInfo[itemKey].spriteID;
        } else {
            return -1;
        }
    }

    public void SetItems(string itemKey, int count) {
        userData.items[itemKey] = count;
        SaveItemData();
    }

    void SaveItemData() {
        string jsonStr = Json.Serialize(userData.items);
        var items = cognitoDataSet.Get(keyItems);
        if (jsonStr != null && !jsonStr.Equals(items))
            cognitoDataSet.Put(keyItems, jsonStr);
    }

    public int GetItemCount(string itemKey) {
        return userData.items[itemKey];
    }

    public string GetItemTitle(string itemKey) {
        if (BoosterItemInfo.ContainsKey(itemKey))
            return BoosterItemInfo[itemKey].title;
        return null;
    }

    public string GetItemDescription(string itemKey) {
        if (BoosterItemInfo.ContainsKey(itemKey))
            return BoosterItemInfo[itemKey].description;
        return null;
    }

    public int GetItemPrice(string itemKey) {
        if (BoosterItemInfo.ContainsKey(itemKey))
            return BoosterItemInfo[itemKey].price;
        return 0;
    }

    public int GetItemValue(string itemKey) {
        if (BoosterItemInfo.ContainsKey(itemKey))
            return BoosterItemInfo[itemKey].value;
        return -1;
    }

    public int GetItemUnlockLevel(string itemKey) {
        if (GetIsStartPackPurchased())
            return 0;

        if (BoosterItemInfo.ContainsKey(itemKey))
            return BoosterItemInfo[itemKey].unlockLevel;
        return -1;
    }

    public void SetStartStage(int stage) {
        userData.startStage = stage;
    }

    public int GetStartStage() {
        return userData.startStage;
    }

    public void SetMoveCleardStage(int currentstage) {
        int stage = GetClearedStage();
        if (currentstage > stage) {
            bStageMove = true;
            SetClearStage(currentstage);
        }
    }

    void SetClearStage(int currentstage) {
        if (userData.cleardStage != currentstage) {
            userData.cleardStage = currentstage;
            cognitoDataSet.Put(keyCleardStage, currentstage.ToString());
        }
    }

    public int GetClearedStage() {
        return userData.cleardStage;
    }

    void SetStageInfo(int stage, StageData stageinfo) {
        if (stage >= 0) {
            userData.stages[stage] = stageinfo;
        }
        SaveStageAll();
    }

    void SaveStageAll() {
        var info = new Dictionary<int, string>();
        for (int i = 0; i < userData.stages.Count; i++) {
            info.Add(i, userData.stages[i].ToString());
        }

        var zip = ZipUtil.ZipString(Json.Serialize(info));
        var items = cognitoDataSet.Get(keyStages);
        if (zip != null && !zip.Equals(items))
            cognitoDataSet.Put(keyStages, zip);
    }
    public StageData GetStageInfo(int stage) {
        return userData.stages[stage];
    }

    public string GetStageInfoToString() {
        return cognitoDataSet.Get(keyStages);
}

    StageData GetStageSerializeData(string info) {
        if (!string.IsNullOrEmpty(info)) {
            Dictionary<string, object> dic = Json.Deserialize(info) as Dictionary<string, object>;

            StageData stageinfo = new StageData();
            stageinfo.isOpened = dic["isopen"].Equals("True");
            stageinfo.score = Convert.ToInt32(dic["score"]);
            stageinfo.star = Convert.ToInt32(dic["star"]);
            return stageinfo;
        }
        return null;
    }

    public void InitStages() {
        if (userData.stages.Count == 0) {
            for (int i = 0; i < MaxStage; i++) {
                StageData info = new StageData();
                info.score = 0;
                info.star = 0;
                info.isOpened = false;
                userData.stages.Add(i, info);
            }
            userData.stages[0].isOpened = true;
        } else if (userData.stages.Count != MaxStage) {
            for (int i = userData.stages.Count; i < MaxStage; i++) {
                StageData info = new StageData();
                info.score = 0;
                info.star = 0;
                info.isOpened = false;
                userData.stages.Add(i, info);
            }
        }
    }

    public int GetInitStartStage() {
        int stagecount = userData.stages.Count;
        if (MaxStage > userData.cleardStage) {
            userData.stages[userData.cleardStage].isOpened = true;
        }
        for (int i = 0; i < stagecount; i++) {
            var info = userData.stages[i];

            if (!info.isOpened) {
                return i;
            }
        }

        return MaxStage;
    }

    Dictionary<int, StageData> DecompressStageData(string decompress) {
        Dictionary<int, StageData> list = new Dictionary<int, StageData>();
        if (!string.IsNullOrEmpty(decompress)) {
            decompress = ZipUtil.UnzipString(decompress);
            var dic = Json.Deserialize(decompress) as Dictionary<string, object>;
            for (int i = 0; i < dic.Count; i++) {
                list.Add(i, GetStageSerializeData((dic[i + string.Empty]).ToString()));
            }
        }
        return list;
    }


    public void SaveCurrentStage(int level, StageData info) {
        var currentstageInfo = userData.stages[level-1];

        if (currentstageInfo.score < info.score)
            currentstageInfo.score = info.score;
        if (currentstageInfo.star < info.star)
            currentstageInfo.star = info.star;
        currentstageInfo.isOpened = true;

        if (level < MaxStage) {
            currentstageInfo = userData.stages[level];
            currentstageInfo.isOpened = true;
            SetMoveCleardStage(level);
        } else {
            if (info.isOpened)
                SetMoveCleardStage(level);
        }

        SetStageInfo(level - 1, userData.stages[level - 1]);
    }

    public void SaveAchievements() {
        var achievements = cognitoDataSet.Get(keyAchievement);
        var current = Singleton<AchievementsManager>.Instance.AchivementsToString();
        if (!current.Equals(achievements))
            cognitoDataSet.Put(keyAchievement, current);
    }

    public string GetAchievements() {
        return cognitoDataSet.Get(keyAchievement);
    }

    int GetClearedStageForConflict(Dictionary<int, StageData> stages) {
        for (int i = 0; i < stages.Count; i++) {
            if (!stages[i].isOpened) {
                return i - 1;
            }
        }
        return 0;
    }

    void HandleSyncSuccess(string error, string data) {
        RiverLogger.Log("error = " + error + ", data = " + data);
        isSyncDone = true;

        if (error == null) {
            cognitoDataSet.UpdateRecords(data);
        }

        RiverServer.Instance.LogEvent("Sync", "Cognito", error == null ? "Success" : "Fail", error);
    }

    string keyCurrentStage = "CurrentStage";
    string keyFirstStart = "firstStart";
    long pre_time;

    public bool IsFBLogin() {
        var fbid = cognitoDataSet.Get(keyFbid);
        if (string.IsNullOrEmpty(fbid) || "Guest".Equals(fbid))
            return false;
        return true;
    }

    public void SetFBLoginId(string fbid) {
        var check = cognitoDataSet.Get(keyFbid);
        if (fbid != null && !fbid.Equals(check))
            cognitoDataSet.Put(keyFbid, fbid);
    }

    public int GetUserAddMoves() {
        int addMoves = 0;
        addMoves = limitScore / LimitScoreMagni;
        return -addMoves;
    }

    public const int LimitScoreMagni = 25;
    public const int LimitScorePlusMagni = 4;
    public const int MaxLimitScore = 125;
    public const int MinLimitScore = -75;

    int limitScore;
    public void AddLimitScore(int moves) {
        limitScore += (moves*LimitScorePlusMagni);
        if (limitScore > MaxLimitScore)
            limitScore = MaxLimitScore;
        if (limitScore < MinLimitScore)
            limitScore = MinLimitScore;

        cognitoDataSet.Put(keyLimitScore, limitScore.ToString());
    }

    public void SubLimitScore() {
        limitScore -= LimitScoreMagni;
        if (limitScore < -MaxLimitScore)
            limitScore = -MaxLimitScore;

        cognitoDataSet.Put(keyLimitScore, limitScore.ToString());
    }

    public int GetUserLimitScore() {
        var item = cognitoDataSet.Get(keyLimitScore);

        if (string.IsNullOrEmpty(item))
            return 0;

        return Convert.ToInt32(item);
    }

    public const int LevelsPerStage = 12;
    public const int MaxStage = 732;
    public const int LotationStartStage = 24;
    public const int LotationMaxStage = 288;
    public const int LotationStageCount = LotationMaxStage - LotationStartStage;

    [HideInInspector]
    public bool bStageMove = false;

    Dictionary<string, Helper> BoosterItemInfo = new Dictionary<string, Helper>() {
        { key_item_spoon,
            new Helper(){ title="SPOON", spriteID=0, description="Removes ALL Jellies in One Row", value = 3, price=19, unlockLevel=2*LevelsPerStage+1} },
        { key_item_cane,
            new Helper(){ title="CANE", spriteID=1, description="Removes ALL Jellies of One Type", value = 3, price = 25, unlockLevel=4*LevelsPerStage+1} },
        { key_item_pudding,
            new Helper(){ title="PUDDING", spriteID=2, description="Removes ALL Neighboring Jellies", value = 3, price=20, unlockLevel=3*LevelsPerStage+1} },
        { key_item_plus1,
            new Helper(){ title="PLUS 1", spriteID=3, description="Increases 1 Point for One Type of Jellies", value = 3, price = 15, unlockLevel=6} }
    };

    Dictionary<string, ProductPrice> HeartPriceList = new Dictionary<string, ProductPrice>() {
        { "5hearts", new ProductPrice(){ values = 5, price = 9 } },
        { "10hearts", new ProductPrice(){ values = 10, price = 16 } },
        { "20hearts", new ProductPrice(){ values = 20, price = 28 } },
    };

    Dictionary<string, ProductPrice> ExtraPriceList = new Dictionary<string, ProductPrice>() {
        { key_extra_5moves, new ProductPrice(){ values = 5, price = 9 } }
    };

    public class ProductPrice {
        public int price { get; set; }
        public int values { get; set; }
    }
}
