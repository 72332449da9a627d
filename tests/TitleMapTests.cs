/*
 * Tests that boot the game into temporary data folders through World and drive it with typed
 * commands. Assertions read the scene name, active objects, CognitoManager and TimeManager values,
 * and the text returned by "show". These singletons, HostProgram.server and Player carry state
 * between steps, so each test boots before it touches Cm. Each test ends by checking that Player
 * recorded no exceptions.
 */
using System;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// Boot, title and stage map from the start: boot data, version check, title play/login/exit, the map, hearts.
public class TitleMapTests
{
    /// <summary>
    /// GameObject.Find only returns active objects, so an object that exists but is hidden counts
    /// as not shown.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;
    /// <summary>
    /// Level numbers are padded to three digits: 2 gives "level002" and 732 gives "level732".
    /// </summary>
    static GameObject Level(int n) => GameObject.Find("level" + n.ToString("D3"));
    /// <summary>
    /// This is read again on each access, so after a reboot it reaches whatever Instance is
    /// current.
    /// </summary>
    static CognitoManager Cm => CognitoManager.Instance;

    [Fact]
    public void BootLoadsFirstRunDataStartsServicesAndKeepsProgressOnTheNextStart()
    {
        // The returned folder is reused at the second Boot, so that boot starts from the saved
        // data of this one.
        string path = World.Boot();
        Assert.True(FB.IsInitialized);
        Assert.True(Social.localUser.authenticated);
        // These are the values of a first run with empty data.
        Assert.Equal(5, Cm.GetHearts());
        Assert.Equal(10, Cm.GetJewels());
        foreach (string k in new[] { "item_spoon", "item_cane", "item_pudding", "item_plus1" }) Assert.Equal(2, Cm.GetItemCount(k));
        Assert.True(Cm.GetStageInfo(0).isOpened);
        Assert.False(Cm.GetStageInfo(1).isOpened);
        Assert.Equal(1200f, TimeManager.Instance.GetLifeTimer());
        Assert.True(UTNotifications.Manager.Instance.Initialized);
        // Reflection reads the private m_Controller field to check that the purchase controller
        // was set up.
        Assert.NotNull(typeof(RiverPurchaseManager).GetField("m_Controller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RiverPurchaseManager.Instance));

        // The jewel change and the guest-button login happen before the reboot, and after it both
        // must still hold.
        Cm.SetJewels(33);
        World.Cmd("click bntGuest");
        World.Boot(path);
        Assert.True(FB.IsLoggedIn);
        Assert.Equal(33, Cm.GetJewels());
        Assert.Contains("buttons: objPlayBnt, bntLogout", World.Cmd("show"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TitleShowsTheUpdateWindowOnlyForANewerServerVersionAndStaysUsableWithoutServer()
    {
        // Each pair is a server version and whether the update window is expected. A null version
        // stops the server instead of setting a version.
        foreach (var (version, update) in new[] { ("1.0.1", true), ("1.0.0", false), ("0.9.9", false), ("0.99.0", false), ("1.1", true), (null, false) }) {
            HostProgram.Boot(World.NewFolder());
            if (version == null) HostProgram.server.Stop();
            else HostProgram.server.Version = version;
            // Three seconds of play let the title finish its version check before the windows are
            // checked.
            Player.Run(3);
            Assert.Equal("Title", World.Scene);
            Assert.Equal(update, Shown("objWindowUpdate"));
            Assert.False(Shown("objWindowLoading"));
        }
        // After the loop, the last boot is the one with the server stopped, so this checks that
        // Play still reaches the map without a server.
        World.Cmd("click objPlayBnt");
        Assert.Equal("StageSelect", World.Scene);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TitlePlaySyncsThroughLoading_FacebookLoginAndLogout_EscapeAndExit()
    {
        World.Boot();
        UnityEngine.Object.FindObjectOfType<TitleController>().StartStageSelect();
        // Two frames pass before the scene switches to Loading.
        Player.Frame();
        Player.Frame();
        Assert.Equal("Loading", World.Scene);
        Player.Run(3);
        Assert.Equal("StageSelect", World.Scene);
        Assert.Contains(HostProgram.server.Log, l => l.Contains("\"Sync\"") && l.Contains("Success"));
        string guest = Cm.GetUserID();
        Assert.NotEmpty(guest);

        World.Cmd("key Escape");
        World.Cmd("key Escape");
        World.Cmd("wait 2");
        Assert.Equal("Title", World.Scene);
        World.Cmd("click bntGuest");
        World.Cmd("wait 2");
        Assert.Equal("StageSelect", World.Scene);
        Assert.True(FB.IsLoggedIn);
        Assert.NotEmpty(Cm.GetUserID());
        // A Facebook login yields a user id different from the guest id. Logging out at 87
        // restores the guest id.
        Assert.NotEqual(guest, Cm.GetUserID());
        Assert.True(Cm.IsFBLogin());

        World.Cmd("key Escape");
        World.Cmd("key Escape");
        World.Cmd("wait 2");
        Assert.Contains("buttons: objPlayBnt, bntLogout", World.Cmd("show"));
        // The click output and the show output are joined, so the button list may appear in
        // either.
        Assert.Contains("buttons: objPlayBnt, bntGuest", World.Cmd("click bntLogout") + World.Cmd("show"));
        Assert.False(FB.IsLoggedIn);
        Assert.False(Cm.IsFBLogin());
        Assert.Equal(guest, Cm.GetUserID());

        World.Cmd("key Escape");
        Assert.True(Shown("objWindowExit"));
        World.Cmd("click exit_bnt_no");
        Assert.False(Shown("objWindowExit"));
        Assert.False(Player.QuitRequested);
        World.Cmd("key Escape");
        World.Cmd("click exit_bnt_yes");
        Assert.True(Player.QuitRequested);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void MapShowsSavedProgressCursorAndLevelWindowsAndPlaysALevel()
    {
        string path = World.Boot();
        // The saved record for stage 1 shows on level001 with two stars, and the cursor and play
        // button move to level002.
        Cm.SaveCurrentStage(1, new CognitoManager.StageData { isOpened = true, score = 30000, star = 2 });
        // With zero hearts, the charge-heart window opens on entering the map and on clicking a
        // level, in place of the play window.
        Cm.SetHearts(0);
        World.Boot(path);
        World.Cmd("click objPlayBnt");
        Assert.Equal("StageSelect", World.Scene);
        Assert.True(Shown("objWindowChargeHeart"));
        World.Cmd("click heart_bnt_x");

        Assert.NotNull(Level(732));
        // The map ends at level 732.
        Assert.Null(Level(733));
        Assert.True(Shown("level001/star/star2/active"));
        Assert.False(Shown("level001/star/star3/active"));
        Assert.True(Shown("level002/btn"));
        Assert.False(Level(3).transform.Find("btn").gameObject.activeSelf);
        Assert.Equal(Level(2).transform.position, GameObject.Find("cursor").transform.position);

        Transform cam = UnityEngine.Object.FindObjectOfType<MapCamera>().transform;
        // The camera is moved away so that gocurrent must scroll it back to level002's height,
        // checked to three decimal places.
        cam.position = new Vector3(0, 300, -10);
        World.Cmd("click gocurrent");
        Assert.Equal(Level(2).transform.position.y, cam.position.y, 3);

        World.Cmd("click level002/btn");
        Assert.True(Shown("objWindowChargeHeart"));
        Assert.False(Shown("objWindowPlay"));
        World.Cmd("click heart_bnt_x");
        // Three hearts are enough for the level window to open.
        Cm.SetHearts(3);
        string show = World.Cmd("click level001/btn") + World.Cmd("show");
        Assert.Contains("txtStageNumber: Stage 1", show);
        Assert.Contains("count: 15 [red]", show);
        Assert.True(Shown("objWindowPlay/star2"));
        Assert.False(Shown("objWindowPlay/star3"));

        World.Cmd("click play_bnt_x");
        show = World.Cmd("click level002/btn") + World.Cmd("show");
        Assert.Contains("txtStageNumber: Stage 2", show);
        Assert.Contains("count: 3 [crocodile]", show);
        Assert.False(Shown("objWindowPlay/star1"));

        World.Cmd("click play_bnt_play");
        World.Cmd("wait 2");
        Assert.Equal("Game", World.Scene);
        Assert.Equal(2, UnityEngine.Object.FindObjectOfType<GamePlay>().currentLevel);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void HeartsCreditTimeAwayOnStartAndResumeAndChargeOneEvery1200SecondsUpToFive()
    {
        string path = World.Fresh();
        ObscuredPrefs.SetString("keyHearts", "2");
        // Worked case: 300 s finish the first heart (2→3), 1200 more give the second (3→4), and
        // the last 200 s leave about 1000 s on the timer.
        ObscuredPrefs.SetFloat("lifeTimer", 300);
        ObscuredPrefs.SetString("keyAppPauseDate", DateTime.UtcNow.AddSeconds(-1700).ToString());
        World.Boot(path);
        Assert.Equal(4, Cm.GetHearts());
        Assert.InRange(TimeManager.Instance.GetLifeTimer(), 990, 1001);
        World.Cmd("click objPlayBnt");
        string show = World.Cmd("show");
        Assert.Contains("txtHeartCount: 4", show);
        Assert.Matches("txtHeartTime: 16:[23]\\d", show);

        GameObject tm = TimeManager.Instance.gameObject;
        // This simulates time away: pause, back-date the stored pause time, then resume, so
        // resuming credits the back-dated gap.
        Action<double> away = seconds => {
            tm.SendMessage("OnApplicationPause", true);
            ObscuredPrefs.SetString("keyAppPauseDate", DateTime.UtcNow.AddSeconds(-seconds).ToString());
            tm.SendMessage("OnApplicationPause", false);
        };
        Cm.SetHearts(3);
        // Five seconds short of the timer adds no heart. Waiting 5 s adds one, and the timer
        // restarts near 1200.
        away(TimeManager.Instance.GetLifeTimer() - 5);
        Assert.Equal(3, Cm.GetHearts());
        World.Cmd("wait 5");
        Assert.Equal(4, Cm.GetHearts());
        Assert.InRange(TimeManager.Instance.GetLifeTimer(), 1190, 1200);
        Assert.Matches("txtHeartCount: 4\\s.*txtHeartTime: 19:5\\d", World.Cmd("show").Replace("\n", " "));

        Cm.SetHearts(1);
        // Timer + 1300 s: one heart when the timer runs out, one more after 1200 s, leaving 100 s
        // counted (1→3, timer ~1100).
        away(TimeManager.Instance.GetLifeTimer() + 1300);
        Assert.Equal(3, Cm.GetHearts());
        Assert.InRange(TimeManager.Instance.GetLifeTimer(), 1097, 1101);
        // Hearts stop at five, and the timer then shows a full 20:00.
        away(10000);
        Assert.Equal(5, Cm.GetHearts());
        Assert.Contains("txtHeartTime: 20:00", World.Cmd("show"));
        Assert.Empty(Player.Exceptions);
    }
}
