/*
 * Drives the stage map and the game through typed commands and checks the social, ad, notification
 * and analytics hooks by what they leave behind: lines printed to the console, events in the host
 * server's log, and calls recorded by the Play Games, AdMob, notification and Android wrappers.
 * Out and ServerLog read those outputs, while ToStageSelect and ToGame reach a scene and fail
 * early if it is not the expected one. Private ad fields are read through reflection so the ad
 * objects themselves can be inspected between frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GoogleMobileAds.Api;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class SocialTests
{
    // Runs a typed command and returns everything printed meanwhile (stand-in lines included).
    static string Out(string line)
    {
        // Console output is redirected into a StringWriter only while the command runs; the
        // finally restores the previous writer even when the command throws, so later output is
        // not swallowed.
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { World.Cmd(line); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>
    /// Joining the log entries with newlines lets a test search all of them with a single Contains.
    /// </summary>
    static string ServerLog() => string.Join("\n", HostProgram.server.Log);

    static void ToStageSelect()
    {
        World.Boot();
        World.Cmd("click objPlayBnt");
        // One click on the title's play button plus five seconds of waiting are expected to land
        // on the stage map.
        World.Cmd("wait 5");
        Assert.Equal("StageSelect", World.Scene);
    }

    static void ToGame()
    {
        ToStageSelect();
        World.Cmd("click play_bnt_play");
        // Six seconds let the Game scene finish loading before the scene name is checked.
        World.Cmd("wait 6");
        Assert.Equal("Game", World.Scene);
    }

    [Fact]
    public void StageSelectLinksContactInviteAndPlayGamesScreens()
    {
        ToStageSelect();
        World.Cmd("click bnt_setting");
        // The settings window must be open before its contact button can be clicked; Single
        // requires exactly one printed line starting with the mailto prefix.
        string mail = Out("click bnt_contact").Split('\n').Single(l => l.StartsWith("OpenURL mailto:"));
        Assert.Contains("OpenURL mailto:support@studio.example?subject=FEEDBACK%2FSUGGESTION&body=", mail);
        // Together with the check that no plus sign appears, spaces must be encoded as %20 and not
        // as +.
        Assert.Contains("Model%3A%20" + SystemInfo.deviceModel.Replace(" ", "%20"), mail);
        Assert.Contains("OS%3A%20" + SystemInfo.operatingSystem.Replace(" ", "%20"), mail);
        Assert.Contains("Version%3A%201.0.0", mail);
        // The user ID is compared in its Uri.EscapeDataString form, so any reserved characters in
        // it must be escaped the same way in the mail body.
        Assert.Contains("GID%3A%20" + Uri.EscapeDataString(CognitoManager.Instance.GetUserID()), mail);
        Assert.DoesNotContain("+", mail);
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.hellomrmonkey", Out("click bnt_rate"));
        // The more-games window has to be open for its links to be clicked, and it is closed again
        // before the invite button is used.
        World.Cmd("click bnt_moregames");
        Assert.Contains("details?id=com.example.jellyjump&utm_source=com.example.match3&utm_medium=inapp&utm_content=moregamelink&utm_campaign=jumpingjelly", Out("click links/jumpingjelly"));
        World.Cmd("click moregames_bnt_x");
        World.Cmd("click bnt_invite");
        Assert.Contains("Facebook: invite dialog https://fb.me/", Out("click invite_bnt_invite"));

        // Signed out: the screens sign in first, then report both scores and open the stars board.
        PlayGamesPlatform.InitializeInstance(null);
        PlayGamesPlatform.Activate();
        World.Cmd("click bnt_leaderboard");
        Assert.True(UnityEngine.Social.localUser.authenticated);
        // Only the last three recorded calls are compared, so earlier entries do not affect the
        // check; order matters: stage score, stars score, then the stars board being shown.
        Assert.Equal(new[] { "score 1 on YOUR_LEADERBOARD_STAGE_ID", "score 0 on YOUR_LEADERBOARD_STARS_ID", "leaderboard YOUR_LEADERBOARD_STARS_ID shown" }, PlayGamesPlatform.Recorded.Skip(PlayGamesPlatform.Recorded.Count - 3));
        // Signing out again means the achievements button is also exercised from the signed-out
        // state.
        PlayGamesPlatform.InitializeInstance(null);
        PlayGamesPlatform.Activate();
        World.Cmd("click bnt_achievement");
        Assert.Equal("achievements shown", PlayGamesPlatform.Recorded.Last());
        string log = ServerLog();
        // Each button is expected to send a "touched" event with its own category; the match needs
        // Category and Action adjacent and in that order in the logged JSON.
        foreach (string c in new[] { "establish", "moregames", "leaderboard", "achivements" }) Assert.Contains("\"Category\":\"" + c + "\",\"Action\":\"touched\"", log);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void SuccessShareScreenshotShareAndLifeNotification()
    {
        ToGame();
        // n is read again after notifications are switched off, so it has to reflect later changes
        // to the scheduled list.
        var n = UTNotifications.Manager.Instance.Scheduled;
        // Entering a game is expected to schedule the simple notification 1200 seconds ahead.
        Assert.Equal(1200, n.Single(x => x.id == SimpleNotificationId).triggerInSeconds);
        World.Cmd("wait 100");
        GamePlay.Instance.ReduceHeartCount();
        Assert.Equal(3, CognitoManager.Instance.GetHearts());
        // The int cast drops the timer's fractional seconds before 1200 is added: a timer of 299.6
        // gives an expected trigger of 299 + 1200 = 1499, and Single requires exactly one
        // scheduled notification.
        Assert.Equal((int)TimeManager.Instance.GetLifeTimer() + 1200, n.Single().triggerInSeconds);

        // The success window is opened directly instead of by finishing the level; the two-second
        // wait lets it appear before its share button is clicked.
        UIManager.Instance.WindowOpen(UIManager.Instance.objWindowSuccess);
        World.Cmd("wait 2");
        Assert.Contains("Facebook: share dialog \"I just cleared LEVEL 1\"", Out("click success_bnt_share"));
        // One share is expected to produce two separate facebook events, share_feed and feedshare.
        Assert.Contains("\"Category\":\"facebook\",\"Action\":\"share_feed\"", ServerLog());
        Assert.Contains("\"Category\":\"facebook\",\"Action\":\"feedshare\"", ServerLog());

        SocialManager.Instance.FacebookShareScreenShot();
        // One frame is advanced before the recorded Android calls are read, so calls made on the
        // next frame are included.
        Player.Frame();
        var calls = AndroidJavaObject.Calls;
        // The shared text must go into a plain-text intent that is started through a chooser on
        // the current activity.
        Assert.Contains("android.content.Intent.putExtra(EXTRA_TEXT, #MonkeyFruitsCrush Won’t you play with me?\nhttps://fb.me/YOUR_APP_LINK_ID)", calls);
        Assert.Contains("android.content.Intent.setType(text/plain)", calls);
        Assert.Contains(calls, c => c.StartsWith("com.unity3d.player.UnityPlayer.currentActivity.startActivity(android.content.Intent.createChooser"));

        // Notifications off: everything is cancelled and no new one is scheduled.
        World.Cmd("click bnt_setting");
        // Switching notifications off in settings is expected to empty the same list that n refers
        // to.
        World.Cmd("click bnt_notification");
        Assert.Empty(n);
        // A request for a life notification after that must schedule nothing.
        TimeManager.Instance.SetLifeNotification(2);
        Assert.Empty(UTNotifications.Manager.Instance.Scheduled);
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// Id of the simple life notification looked up in the scheduled list.
    /// </summary>
    const int SimpleNotificationId = 1;

    [Fact]
    public void BannerAndEveryFourthInterstitial()
    {
        ToStageSelect();
        GoogleAdmob ads = GoogleAdmob.Instance;
        // bannerView and interstitial are private instance fields of GoogleAdmob, read by
        // reflection so the test can hold the ad objects and see when they are replaced or
        // cleared.
        FieldInfo bf = typeof(GoogleAdmob).GetField("bannerView", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo inf = typeof(GoogleAdmob).GetField("interstitial", BindingFlags.NonPublic | BindingFlags.Instance);
        BannerView banner = (BannerView)bf.GetValue(ads);
        Assert.True(banner.loaded && banner.showing);
        InterstitialAd inter = (InterstitialAd)inf.GetValue(ads);
        Assert.True(inter.IsLoaded());
        // Counting from boot, the third call made here is the one that shows the ad; the two
        // before it leave shownCount at 0.
        ads.ShowInterstitial();
        ads.ShowInterstitial();
        Assert.Equal(0, inter.shownCount);
        ads.ShowInterstitial();
        Assert.Equal(1, inter.shownCount);
        // Showing consumes the loaded ad, so it no longer reports as loaded.
        Assert.False(inter.IsLoaded());
        // Closed, the shown ad is destroyed and a new one is loaded for the next fourth call.
        Player.Frame();
        // Two frames pass for the close to be handled and the replacement to load.
        Player.Frame();
        InterstitialAd next = (InterstitialAd)inf.GetValue(ads);
        Assert.True(inter.destroyed && next.IsLoaded());
        // Three calls after the reload stay short of the next fourth, so the new ad is not shown.
        for (int i = 0; i < 3; i++) ads.ShowInterstitial();
        Assert.Equal(0, next.shownCount);
        // Hidden, the ad is gone; the next fourth call loads a new one and shows it.
        ads.HideInterstitial();
        // Hiding clears the private field to null instead of keeping a loaded ad.
        Assert.Null(inf.GetValue(ads));
        // This is the fourth call since the last show, so a new ad is created; one frame later it
        // has been shown once.
        ads.ShowInterstitial();
        next = (InterstitialAd)inf.GetValue(ads);
        Player.Frame();
        Assert.Equal(1, next.shownCount);
        // A preload that did not load is loaded again on the fourth call and shown.
        Player.Frame();
        Player.Frame();
        next = (InterstitialAd)inf.GetValue(ads);
        // Marking the current ad as not loaded forces the fourth of the next four calls down the
        // reload path.
        next.loaded = false;
        for (int i = 0; i < 4; i++) ads.ShowInterstitial();
        Player.Frame();
        Assert.Equal(1, next.shownCount);
        inter = next;

        // A click on either ad is expected to log an admob "touched" event labelled banner or
        // interstitial once a frame has passed.
        banner.Click();
        inter.Click();
        Player.Frame();
        Assert.Contains("\"Category\":\"admob\",\"Action\":\"touched\",\"Label\":\"banner\"", ServerLog());
        Assert.Contains("\"Category\":\"admob\",\"Action\":\"touched\",\"Label\":\"interstitial\"", ServerLog());

        // Leaving the map for the game is expected to destroy and hide the banner and clear its
        // private field.
        World.Cmd("click play_bnt_play");
        Assert.True(banner.destroyed && !banner.showing);
        Assert.Null(bf.GetValue(ads));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AchievementsReportOnceOnCrossingWhileSignedIn()
    {
        // A fresh world with Play Games active but nobody signed in, so the first crocodile event
        // is registered while signed out.
        World.Fresh();
        PlayGamesPlatform.Activate();
        AchievementsManager am = AchievementsManager.Instance;
        am.Init("");
        am.RegisterEvent(AchievementType.crocodile);
        UnityEngine.Social.localUser.Authenticate(ok => { });
        am.RegisterEvent(AchievementType.crocodile);
        // Setting red to 9 after sign-in reports nothing, so 9 is below the first red tier.
        am.RegisterEvent(AchievementType.red, 9);
        Assert.Empty(PlayGamesPlatform.Recorded);
        // The add takes red from 9 to 10, the first tier, which is reported once; stars 12 crosses
        // the first stars tier, and the later red event and stars 14 add no second report.
        am.RegisterEventAdd("red", 1);
        am.RegisterEvent("red");
        am.RegisterEvent(AchievementType.stars, 12);
        am.RegisterEvent(AchievementType.stars, 14);
        Assert.Equal(new[] { "achievement ACHIEVEMENT_ID_RED_1 progress 100", "achievement ACHIEVEMENT_ID_STARS_1 progress 100" }, PlayGamesPlatform.Recorded);
        // After the claim the next red tier is 1000: setting 999 reports nothing and the add
        // reaches 1000, which is why the count is only 3.
        Assert.Equal(2, am.ClaimAchievements("red"));
        am.RegisterEvent(AchievementType.red, 999);
        am.RegisterEventAdd("red", 1);
        Assert.Equal("achievement ACHIEVEMENT_ID_RED_2 progress 100", PlayGamesPlatform.Recorded.Last());
        Assert.Equal(3, PlayGamesPlatform.Recorded.Count);

        // The second tier is passed before the first is claimed: it is told at its crossing, once.
        am.RegisterEvent(AchievementType.stars, 200);
        Assert.Equal(2, am.ClaimAchievements("stars"));
        am.RegisterEvent(AchievementType.stars);
        Assert.Equal("achievement ACHIEVEMENT_ID_STARS_2 progress 100", PlayGamesPlatform.Recorded.Last());
        // A count of 4 allows just one new report across the stars 200 event, the claim and the
        // plain stars event.
        Assert.Equal(4, PlayGamesPlatform.Recorded.Count);
    }

    [Fact]
    public void MapCameraDragGlideBoundsAndGuiButton()
    {
        ToStageSelect();
        // The play window is closed so the touches below reach the camera.
        World.Cmd("click play_bnt_x");
        MapCamera mc = UnityEngine.Object.FindObjectOfType<MapCamera>();
        Vector3 start = mc.transform.position;
        Input.SetTouches(new Touch { position = new Vector2(0, -100), phase = TouchPhase.Began });
        Player.Frame();
        Input.SetTouches(new Touch { position = new Vector2(0, -200), phase = TouchPhase.Moved });
        Player.Frame();
        // Dragging the touch 100 pixels down moves the camera 0.8 units up, checked to three
        // decimal places.
        Assert.Equal(start.y + 0.8f, mc.transform.position.y, 3);
        Input.SetTouches(new Touch { position = new Vector2(0, -200), phase = TouchPhase.Ended });
        Player.Frame();
        // With no touches left the camera keeps gliding; after one second it has moved more than
        // another unit the same way.
        Input.SetTouches();
        float released = mc.transform.position.y;
        Player.Run(1);
        Assert.True(mc.transform.position.y > released + 1);
        // A long drag the other way stops at the bottom edge of the bounds; sideways stays inside too.
        Input.SetTouches(new Touch { position = new Vector2(0, 0), phase = TouchPhase.Began });
        Player.Frame();
        // A move of (5000, 50000) pixels goes far past the bounds; once settled, the camera sits
        // where its view edge meets them: bounds min plus the orthographic half-height vertically,
        // and plus half-height times width over height horizontally, with z unchanged.
        Input.SetTouches(new Touch { position = new Vector2(5000, 50000), phase = TouchPhase.Moved });
        Player.Frame();
        Input.SetTouches();
        Player.Run(1);
        Assert.Equal(mc.Bounds.min.y + mc.Camera.orthographicSize, mc.transform.position.y, 3);
        Assert.Equal(mc.Bounds.min.x + mc.Camera.orthographicSize * Screen.width / Screen.height, mc.transform.position.x, 3);
        Assert.Equal(start.z, mc.transform.position.z);

        // A level button: Pressed on touch, its event opens the play window; not with UI over it.
        Transform btn = GameObject.Find("level001").transform.Find("btn");
        // The mouse is placed over the button, not pressed, and a frame passes so that position is
        // used before the handlers are called.
        Input.SetMouse(btn.position, false);
        Player.Frame();
        // SendMessage calls the button's mouse handlers directly, in the order Unity calls them on
        // a click.
        btn.gameObject.SendMessage("OnMouseDown");
        Assert.True(btn.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Pressed"));
        btn.gameObject.SendMessage("OnMouseUpAsButton");
        Player.Run(1);
        Assert.True(GameObject.Find("objWindowPlay") != null);
        World.Cmd("click play_bnt_x");
        Assert.True(GameObject.Find("objWindowPlay") == null);
        World.Cmd("click bnt_setting");
        // With settings open and the pointer over setting_alpha, the button's release must not
        // open the play window.
        Input.SetMouse(GameObject.Find("setting_alpha").transform.position, false);
        Player.Frame();
        btn.gameObject.SendMessage("OnMouseUpAsButton");
        Player.Run(1);
        Assert.True(GameObject.Find("objWindowPlay") == null);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void SmallComponentsFpsSoundsAndBenchmark()
    {
        World.Fresh();
        new GameObject("fps").AddComponent<FPSDisplay>();
        Player.Run(3);
        // The label expects 60 fps, which is 1000 / 60 ≈ 16.7 ms per frame to one decimal.
        Assert.Equal("16.7 ms (60 fps)", GUI.LastLabel);

        Scenes.Register();
        AnimationEvent ae = new GameObject("ae").AddComponent<AnimationEvent>();
        var calls = new (Action call, string sound)[] {
            (ae.StickSoundShake, "feelerrelease"), (ae.StickSoundExplosion, "explosion_big"), (ae.SpoonSoundPong, "magic-sfx"),
            (ae.SpoonSoundMagic, "explosion_big"), (ae.PuddingSouncShake, "Other eyes2"), (ae.PuddingSoundExplosion, "Item") };
        foreach (var c in calls) {
            // Every source is stopped before each call, so Single finds exactly the one the call
            // started; two playing sources would fail the check.
            foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType<AudioSource>()) a.Stop();
            c.call();
            Assert.Equal(c.sound, UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.isPlaying).clip.name);
        }

        foreach (int type in new[] { 0, 1 }) {
            GameObject bench = new GameObject("bench");
            // The object stays inactive while the component is added and set up, so SpawnType and
            // TheFont are in place before activation runs its setup.
            bench.SetActive(false);
            var b = bench.AddComponent<TMPro.Examples.Benchmark03>();
            b.SpawnType = type;
            b.TheFont = new Font();
            bench.SetActive(true);
            Player.Frame();
        }
        // Across both spawn types the scene must hold 12 TextMeshPro objects showing "@" at size
        // 96 and 12 TextMesh objects whose renderer uses the font's own material.
        Assert.Equal(12, UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshPro>().Count(t => t.text == "@" && t.fontSize == 96));
        Assert.Equal(12, UnityEngine.Object.FindObjectsOfType<TextMesh>().Count(t => t.text == "@" && t.font != null && t.GetComponent<Renderer>().sharedMaterial == t.font.material));
        Assert.Empty(Player.Exceptions);
    }
}
