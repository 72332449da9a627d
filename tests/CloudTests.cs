/*
 * Runs the game against a local GameServer.Server that each test picks through the
 * RIVER_SERVER_URL variable. It checks dataset sync per login type, keeping local data when the
 * server cannot be reached, migration of earlier saves, analytics lines in the server log, rules
 * driven by server time, and map downloads. Each test that uses a server pairs UseServer with Done
 * in a finally block, so the variable and the server are reset even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

// Cloud save, migration, analytics, server time and remote download against the server stand-in.
public class CloudTests
{
    // Starts a server stand-in of the test's own (or none: a dead address) that the next Boot uses.
    static GameServer.Server UseServer(string folder, bool up = true)
    {
        // Disposes the shared host server first, so only this test's server answers the next Boot.
        if (HostProgram.server != null) HostProgram.server.Dispose();
        HostProgram.server = null;
        // The server's data and its CDN files live under the test's own folder; the CDN folder is
        // where RemoteDownloadUnzipsANewVersionOnly places its zip.
        var srv = new GameServer.Server(Path.Combine(folder, "server"), Path.Combine(folder, "cdn"), "1.0.0");
        Environment.SetEnvironmentVariable("RIVER_SERVER_URL", up ? srv.Start() : "http://127.0.0.1:1/");
        return srv;
    }

    static void Done(GameServer.Server srv)
    {
        srv.Dispose();
        // Clearing the variable lets later boots go back to their default server.
        Environment.SetEnvironmentVariable("RIVER_SERVER_URL", null);
    }

    static string Pref(string key) => ObscuredPrefs.GetString(key);

    // Names the types as the game's earlier (Unity) build wrote them: the scripts in Assembly-CSharp, List<> in mscorlib.
    class EarlierBuildNames : System.Runtime.Serialization.SerializationBinder
    {
        const string Scripts = "Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";
        public override void BindToName(Type type, out string assemblyName, out string typeName)
        {
            assemblyName = typeName = null;
            if (type == typeof(StageInfo)) { assemblyName = Scripts; typeName = "StageInfo"; }
            // A generic list's name carries the element type's full assembly-qualified name inside
            // double brackets.
            if (type == typeof(List<StageInfo>)) { assemblyName = "mscorlib"; typeName = "System.Collections.Generic.List`1[[StageInfo, " + Scripts + "]]"; }
        }
        public override Type BindToType(string assemblyName, string typeName) => null;
    }

    /// <summary>
    /// Logs in with the given button and waits until stage select loads.
    /// </summary>
    static void Play(string button)
    {
        World.Cmd("click " + button);
        World.Cmd("wait 5");
        Assert.Equal("StageSelect", World.Scene);
    }

    [Fact]
    public void CloudSaveReachesServerAndASecondInstallPerLoginType()
    {
        var srv = UseServer(World.NewFolder());
        try {
            string p1 = World.Boot();
            Play("objPlayBnt");
            string guestId = CognitoManager.Instance.GetUserID();
            Assert.StartsWith("us-east-1:", guestId);
            // The first sync on this install sets the guest count to 1, and the explicit sync
            // below raises it to 2.
            Assert.Equal("1", Pref("prefsGuestDatasetSyncCount"));
            CognitoManager.Instance.SetJewels(77);
            CognitoManager.Instance.SaveCurrentStage(1, new CognitoManager.StageData { isOpened = true, score = 500, star = 2 });
            CognitoManager.Instance.StartSynctoCognito();
            Player.Run(1);
            Assert.Equal("2", Pref("prefsGuestDatasetSyncCount"));

            // Reboots the same install folder, so the guest identity and counts stay in prefs
            // while the second login type gets its own identity.
            World.Boot(p1);
            Play("bntGuest");
            string fbId = CognitoManager.Instance.GetUserID();
            Assert.StartsWith("us-east-1:", fbId);
            Assert.NotEqual(guestId, fbId);
            Assert.Equal(guestId, Pref("prefsGuestIdentity"));
            Assert.Equal("1", Pref("prefsFBDatasetSyncCount"));
            Assert.Equal("2", Pref("prefsGuestDatasetSyncCount"));

            // Boot with no path starts a fresh install. It begins with the default 10 jewels until
            // the same login pulls the saved data from the server.
            World.Boot();
            Assert.Equal(10, CognitoManager.Instance.GetJewels());
            Play("bntGuest");
            Assert.Equal(fbId, CognitoManager.Instance.GetUserID());
            Assert.Equal(77, CognitoManager.Instance.GetJewels());
            Assert.Equal(1, CognitoManager.Instance.GetClearedStage());
            Assert.Equal(2, CognitoManager.Instance.GetStageInfo(0).star);
            Assert.True(CognitoManager.Instance.GetStageInfo(1).isOpened);
            Assert.Contains("txtJewels: 77", World.Cmd("show"));
            // A new install has no guest identity to remember.
            Assert.Equal("", Pref("prefsGuestIdentity"));
            Assert.Empty(Player.Exceptions);
        } finally { Done(srv); }
    }

    [Fact]
    public void FailedSyncEndsTheWaitAndKeepsLocalData()
    {
        var srv = UseServer(World.NewFolder(), false);
        try {
            World.Boot();
            CognitoManager.Instance.SetJewels(42);
            Play("objPlayBnt");
            // The unreachable server still ends the sync wait. Local jewels stay, and no user ID
            // is assigned.
            Assert.True(CognitoManager.Instance.IsSyncDone);
            Assert.Equal(42, CognitoManager.Instance.GetJewels());
            Assert.Equal("", CognitoManager.Instance.GetUserID());
            Assert.Empty(Player.Exceptions);
        } finally { Done(srv); }
    }

    [Fact]
    public void OldDataIsMigrated()
    {
        // Seeds a fresh folder with the keys, binary stage list and local dataset file that an
        // earlier save would hold, before the first Boot reads them.
        string p = World.Fresh();
        ObscuredPrefs.SetString("keyIdentity", "us-east-1:old");
        ObscuredPrefs.SetString("keyHearts", "2");
        ObscuredPrefs.SetInt("firstStart", 1);
        ObscuredPrefs.SetInt("CurrentStage", 3);
        var ms = new MemoryStream();
#pragma warning disable SYSLIB0011
        // Writes three opened stages with 3 stars and 900 points each.
        new BinaryFormatter { Binder = new EarlierBuildNames() }.Serialize(ms, Enumerable.Range(0, 3).Select(i => new StageInfo { isOpened = true, star = 3, score = 900 }).ToList());
#pragma warning restore SYSLIB0011
        ObscuredPrefs.SetString("StageData", Convert.ToBase64String(ms.ToArray()));
        string local = Path.Combine(p, "cognito_local.json");
        // The UserInfo dataset carries values with sync counts, plus a junk entry; migration must
        // pass over the junk.
        File.WriteAllText(local, "{\"UserInfo\":{\"keyJewels\":{\"Value\":\"50\",\"SyncCount\":7},\"keyCleardStage\":{\"Value\":\"2\",\"SyncCount\":3},\"junk\":\"x\"},\"Other\":{}}");
        World.Boot(p);
        var cm = CognitoManager.Instance;
        Assert.Equal(5, cm.GetHearts());
        Assert.Equal(80, cm.GetJewels());
        Assert.Equal(3, cm.GetClearedStage());
        Assert.Equal(900, cm.GetStageInfo(2).score);
        // Stage index 3, the one after the three migrated stages, opens; index 4 stays closed.
        Assert.True(cm.GetStageInfo(3).isOpened);
        Assert.False(cm.GetStageInfo(4).isOpened);
        Assert.Equal("us-east-1:old", cm.GetUserID());
        // The identity moves out of its old key but remains the user ID.
        Assert.False(ObscuredPrefs.HasKey("keyIdentity"));
        // The sync count of 7 is taken from the migrated dataset entry.
        Assert.Equal("7", Pref("prefsGuestDatasetSyncCount"));
        Assert.DoesNotContain("UserInfo", File.ReadAllText(local));
        Assert.Equal(5, ObscuredPrefs.GetInt("firstStart"));

        // With stage 4 saved as current, only firstStart 2 opens that stage; both versions start
        // with 40 jewels.
        foreach (int v in new[] { 2, 3 }) {
            p = World.Fresh();
            ObscuredPrefs.SetInt("firstStart", v);
            ObscuredPrefs.SetInt("CurrentStage", 4);
            World.Boot(p);
            Assert.Equal(40, CognitoManager.Instance.GetJewels());
            Assert.Equal(v == 2, CognitoManager.Instance.GetStageInfo(4).isOpened);
        }
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AnalyticsReachTheServerLog()
    {
        string p = World.NewFolder();
        var srv = UseServer(p);
        try {
            World.Boot(p);
            Play("objPlayBnt");
            World.Cmd("click jewel_bnt_plus");
            // Makes the next store purchase succeed, so the silver pack produces the transaction
            // line expected below.
            UnityEngine.Purchasing.TestStore.PayNextPurchase();
            World.Cmd("click silver_pack");
            World.Cmd("click heart_bnt_plus");
            World.Cmd("click 5hearts");
            World.Cmd("click level001/btn");
            World.Cmd("click play_bnt_play");
            World.Cmd("wait 5");
            World.Boot(p);
            World.Cmd("click bntGuest");
            World.Boot(p);
            World.Cmd("click bntLogout");
            string log;
            // Copies the log under its own lock before searching it.
            lock (srv.Log) log = string.Join("\n", srv.Log);
            foreach (string s in new[] {
                "{\"Type\":\"event\",\"Category\":\"Sync\",\"Action\":\"Cognito\",\"Label\":\"Success\",\"Value\":null}",
                "{\"Type\":\"screen\",\"Screen\":\"stageselect\"}",
                "{\"Type\":\"event\",\"Category\":\"jewel_shop\",\"Action\":\"touched\",\"Label\":\"com.river.hellomrmonkey.silver_pack\",\"Value\":115}",
                "{\"Type\":\"transaction\",\"ItemId\":\"silver_pack\",\"Affiliation\":\"jewel_shop/StageSelect\",\"Price\":9.99,\"Tax\":0,\"Shipping\":0}",
                "{\"Type\":\"tracking\",\"Category\":\"hearts_shop\",\"Key\":\"5hearts\",\"Value\":\"-9\"}",
                "{\"Type\":\"screen\",\"Screen\":\"gameplay\"}",
                "{\"Type\":\"tracking\",\"Category\":\"facebook\",\"Key\":\"logout\",\"Value\":\"\"}" })
                Assert.Contains(s, log);
            Assert.Empty(Player.Exceptions);
        } finally { Done(srv); }
    }

    [Fact]
    public void ServerTimeDrivesDailyBonusAndLimitScore()
    {
        // Server times are stored as UTC with milliseconds, and with literal T and Z characters.
        const string fmt = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
        string p = World.NewFolder();
        var srv = UseServer(p);
        try {
            World.Boot(p);
            var tm = TimeManager.Instance;
            Assert.True(tm.IsServerTimeSet);
            string now = Pref("keyConnectTime");
            DateTime server = DateTime.ParseExact(now, fmt, System.Globalization.CultureInfo.InvariantCulture);
            // The stored connect time must be within −5 to 60 seconds of the local clock.
            Assert.InRange((DateTime.UtcNow - server).TotalSeconds, -5, 60);
            Assert.True(tm.CanDailyBonusSpin());
            tm.SetDailyBonusGetTime();
            Assert.False(tm.CanDailyBonusSpin());
            // Taking the bonus schedules a notification for a full day later.
            Assert.Contains(UTNotifications.Manager.Instance.Scheduled, n => n.triggerInSeconds == 86400);
            // Bonus boundary: 86399 seconds since the last spin is still too soon, while 86400
            // allows a spin.
            ObscuredPrefs.SetString("keyDailyBonusTime", server.AddSeconds(-86399).ToString(fmt));
            Assert.False(tm.CanDailyBonusSpin());
            ObscuredPrefs.SetString("keyDailyBonusTime", server.AddSeconds(-86400).ToString(fmt));
            Assert.True(tm.CanDailyBonusSpin());

            // A last connection 2.9 days ago leaves the limit score at 0, while 3 days makes the
            // next boot set it to the minimum.
            ObscuredPrefs.SetString("keyConnectTime", server.AddDays(-2.9).ToString(fmt));
            tm.OnGetServerTimeAsync(now);
            Assert.Equal(0, CognitoManager.Instance.GetUserLimitScore());
            ObscuredPrefs.SetString("keyConnectTime", server.AddDays(-3).ToString(fmt));
            World.Boot(p);
            Assert.Equal(CognitoManager.MinLimitScore, CognitoManager.Instance.GetUserLimitScore());
            Assert.Empty(Player.Exceptions);
        } finally { Done(srv); }
    }

    [Fact]
    public void RemoteDownloadUnzipsANewVersionOnly()
    {
        string p = World.NewFolder();
        var srv = UseServer(p);
        try {
            World.Boot(p);
            // The CDN path is built from product name, Maps and platform folder; Maps_2.zip holds
            // version 2 of the maps.
            string cdn = Path.Combine(p, "cdn", Application.productName, "Maps", "LinuxPlayer");
            Directory.CreateDirectory(cdn);
            using (var zip = ZipFile.Open(Path.Combine(cdn, "Maps_2.zip"), ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("7_.json").Open())) w.Write("{\"levels\":[]}");
            var dl = FileFromS3DonwLoader.Instance;
            string got = Path.Combine(p, "Maps", "7_.json");
            // Round 0 asks for version 2 and extracts it. Round 1 asks for version 2 again, which
            // is already stored, so nothing is written. Round 2 asks for version 3, which has no
            // zip, so nothing is written and the stored version stays 2.
            for (int i = 0; i < 3; i++) {
                string v = i < 2 ? "2" : "3";
                // IsDone is reset before each check, because the coroutine sets it when the check
                // ends.
                dl.IsDone = false;
                dl.StartCoroutine(dl.OnVersionCheck(v));
                Player.Run(0.5f);
                Assert.True(dl.IsDone);
                Assert.Equal(i == 0, File.Exists(got));
                Assert.Equal("2", dl.GetVersion());
                // Deleting the file means the next round can only see a fresh extraction.
                if (File.Exists(got)) File.Delete(got);
            }
            // The download's temporary folder is left empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(p, "tmp")));
            Assert.Empty(Player.Exceptions);
        } finally { Done(srv); }
    }
}
