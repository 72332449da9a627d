/*
 * Drives the stage map through typed commands and direct calls on CognitoManager, the test store
 * and scene objects, then checks saved hearts, jewels, items, stages and achievements against the
 * windows and texts shown. The helpers reach the map, leave it and come back through Escape, look
 * up objects and texts by name, capture console output, and set up a won level by saving its
 * result and reloading the map. Entry popups are read as a sequence over repeated visits to check
 * the order they take.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Xunit;

// Stage map: hearts and jewel shop, store purchases, achievements, entry popups, the cursor after a win, Escape.
public class StageMapShopTests
{
    /// <summary>
    /// Shortcut to the singleton that holds the saved player data.
    /// </summary>
    static CognitoManager Cm => CognitoManager.Instance;

    static void ToMap()
    {
        World.Boot();
        World.Cmd("click objPlayBnt");
        Assert.Equal("StageSelect", World.Scene);
    }

    // Back to the title with Escape and on to the map again.
    static void Revisit()
    {
        // Escape is pressed up to three times and stops once the scene changes, because an open
        // window takes an Escape before the map itself is left.
        for (int i = 0; i < 3 && World.Scene == "StageSelect"; i++) World.Cmd("key Escape");
        Assert.Equal("Title", World.Scene);
        World.Cmd("click objPlayBnt");
        Assert.Equal("StageSelect", World.Scene);
    }

    /// <summary>
    /// GameObject.Find only returns active objects, so an inactive window counts as closed.
    /// </summary>
    static bool Open(string name) => GameObject.Find(name) != null;
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    static string Tmp(Transform t, string child) => t.Find(child).GetComponent<TextMeshProUGUI>().text;

    static string Console(Action a)
    {
        // Same redirect as elsewhere; System.Console is written in full because this helper is
        // itself named Console.
        TextWriter old = System.Console.Out;
        StringWriter w = new StringWriter();
        System.Console.SetOut(w);
        try { a(); } finally { System.Console.SetOut(old); }
        return w.ToString();
    }

    // As if the level was played and won, and the game went back to the map.
    static void Won(int level, int star)
    {
        // The start stage and the stage result (score 1000) are saved before the map is reloaded,
        // and three seconds let it finish loading.
        Cm.SetStartStage(level);
        Cm.SaveCurrentStage(level, new CognitoManager.StageData { isOpened = true, star = star, score = 1000 });
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneStageSelect);
        World.Cmd("wait 3");
    }

    [Fact]
    public void HeartsAreBoughtWithJewelsOrTheShopOpens()
    {
        ToMap();
        World.Cmd("click play_bnt_x");
        World.Cmd("click heart_bnt_plus");
        // Twenty hearts need more than the 10 jewels held, so the jewel shop opens in their place;
        // hearts and jewels stay at 5 and 10, and the map is held in POPUP state with its alpha
        // window shown.
        World.Cmd("click 20hearts");
        Assert.True(Open("objWindowJewelShop"));
        Assert.False(Open("objWindowChargeHeart") || Open("objWindowLoading"));
        SelectController sc = UnityEngine.Object.FindObjectOfType<SelectController>();
        Assert.True(sc.selectState == SelectState.POPUP && sc.alpha_window.activeSelf);
        Assert.Equal(5, Cm.GetHearts());
        Assert.Equal(10, Cm.GetJewels());

        World.Cmd("click jewelshop_bnt_x");
        World.Cmd("click heart_bnt_plus");
        // Five hearts cost 9 jewels: 10 jewels leave 1 while hearts go from 5 to 10, and both
        // windows close.
        World.Cmd("click 5hearts");
        Assert.False(Open("objWindowChargeHeart") || Open("objWindowJewelShop"));
        Assert.Equal(10, Cm.GetHearts());
        Assert.Equal("1", Text("txtJewels"));

        // With 16 jewels, ten hearts use all 16 and take hearts from 10 to 20.
        Cm.SetJewels(16);
        World.Cmd("click heart_bnt_plus");
        World.Cmd("click 10hearts");
        Assert.Equal(20, Cm.GetHearts());
        Assert.Equal(0, Cm.GetJewels());
        Assert.Equal("20", Text("txtHeartCount"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void StorePurchasesPayOnlyWhenTheStoreDoes()
    {
        ToMap();
        World.Cmd("click play_bnt_x");
        World.Cmd("click jewel_bnt_plus");
        // Without PayNextPurchase the test store fails the purchase: nothing is credited, the shop
        // stays open and no loading window is left behind.
        string o = Console(() => World.Cmd("click bronze_pack"));
        Assert.Contains("Purchase failed: bronze_pack", o);
        Assert.Equal(10, Cm.GetJewels());
        Assert.True(Open("objWindowJewelShop"));
        Assert.False(Open("objWindowLoading"));

        int syncs = HostProgram.server.Log.Count(l => l.Contains("\"Sync\""));
        // One paid purchase adds 55 jewels (10 to 65), closes the shop and sends exactly one more
        // Sync to the server.
        UnityEngine.Purchasing.TestStore.PayNextPurchase();
        World.Cmd("click bronze_pack");
        Assert.Equal(65, Cm.GetJewels());
        Assert.Equal("65", Text("txtJewels"));
        Assert.False(Open("objWindowJewelShop") || Open("objWindowLoading"));
        Assert.Equal(syncs + 1, HostProgram.server.Log.Count(l => l.Contains("\"Sync\"")));

        // The starter pack behaves the same: unpaid it credits nothing and the button stays; paid
        // it adds 50 jewels (65 to 115) and the items 5, 5, 5 and 2, and the button is still
        // absent after leaving and re-entering the map.
        World.Cmd("click bntStarterPack");
        World.Cmd("click start_pack");
        Assert.Equal(65, Cm.GetJewels());
        Assert.True(Open("bntStarterPack"));
        UnityEngine.Purchasing.TestStore.PayNextPurchase();
        World.Cmd("click start_pack");
        Assert.Equal(115, Cm.GetJewels());
        Assert.Equal(new[] { 5, 5, 5, 2 }, new[] { CognitoManager.key_item_cane, CognitoManager.key_item_spoon, CognitoManager.key_item_pudding, CognitoManager.key_item_plus1 }.Select(Cm.GetItemCount));
        Assert.False(Open("bntStarterPack") || Open("objWindowStarterPack") || Open("objWindowLoading"));
        Revisit();
        Assert.False(Open("bntStarterPack"));

        // With no spoons and no jewels, buying the item in game sends the player to the jewel
        // shop; a failed pack leaves 0, a paid one adds 115 and returns to the item window.
        Cm.SetItems(CognitoManager.key_item_spoon, 0);
        Cm.SetJewels(0);
        World.Cmd("click play_bnt_play");
        World.Cmd("wait 3");
        World.Cmd("click bnt_spoon");
        World.Cmd("click bnt_buy");
        Assert.True(Open("objWindowJewelShop"));
        World.Cmd("click silver_pack");
        Assert.Equal(0, Cm.GetJewels());
        Assert.True(Open("objWindowJewelShop"));
        UnityEngine.Purchasing.TestStore.PayNextPurchase();
        World.Cmd("click silver_pack");
        Assert.Equal(115, Cm.GetJewels());
        Assert.True(Open("objWindowItemBuy"));
        Assert.False(Open("objWindowJewelShop") || Open("objWindowLoading"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AchievementsShowProgressAndClaimJewels()
    {
        ToMap();
        Assert.False(Open("objAchievementsNoti"));
        // Red 1000 and stars 5 are saved, then the map is left and re-entered, after which the
        // notification mark is expected.
        AchievementsManager.Instance.RegisterEvent(AchievementType.red, 1000);
        AchievementsManager.Instance.RegisterEvent(AchievementType.stars, 5);
        Cm.SaveAchievements();
        Revisit();
        Assert.True(Open("objAchievementsNoti"));
        World.Cmd("click play_bnt_x");
        World.Cmd("click bnt_achievements");
        Transform red = GameObject.Find("contents/red").transform, croc = GameObject.Find("contents/stars").transform;
        // Red's first tier (10) is complete and pays 2 jewels; stars at 5 of 10 give a slider
        // value of 0.5 and a hidden claim button.
        Assert.Equal(("Collect 10 Red Fruits", "10/10", "2"), (Tmp(red, "description"), Tmp(red, "txtProcess"), Tmp(red, "txtJewels")));
        Assert.Equal(("Collect 10 Stars", "5/10"), (Tmp(croc, "description"), Tmp(croc, "txtProcess")));
        Assert.Equal(0.5f, croc.Find("Slider").GetComponent<Slider>().value);
        Assert.False(croc.Find("bnt_claim").gameObject.activeSelf);

        Button claim = red.Find("bnt_claim").GetComponent<Button>();
        claim.OnPointerClick(new PointerEventData(EventSystem.current));
        // Claiming takes jewels from 10 to 12 at once, while the shown count steps up: 11 after 1
        // second, 12 after 2.5 seconds in total.
        Player.Run(1);
        Assert.Equal(12, Cm.GetJewels());
        Assert.Equal("11", Text("txtJewels"));
        Player.Run(1.5f);
        Assert.Equal("12", Text("txtJewels"));
        // The next red tier, 1000, is already met by the saved 1000 and pays 8 jewels.
        Assert.Equal(("Collect 1000 Red Fruits", "1000/1000", "8"), (Tmp(red, "description"), Tmp(red, "txtProcess"), Tmp(red, "txtJewels")));
        World.Cmd("click red/bnt_claim");
        // 12 + 8 = 20 jewels; the third tier, 7500, is shown at 1000/7500 with no claim button,
        // two stars lit, grade 2 and the notification gone.
        Assert.Equal(20, Cm.GetJewels());
        Assert.Equal(("Collect 7500 Red Fruits", "1000/7500"), (Tmp(red, "description"), Tmp(red, "txtProcess")));
        Assert.False(claim.gameObject.activeSelf);
        Assert.Equal(2, red.Find("stars").Cast<Transform>().Count(s => s.Find("enabled").gameObject.activeSelf));
        World.Cmd("click achievements_bnt_x");
        Assert.False(Open("objAchievementsNoti"));
        Assert.Equal(2, AchievementsManager.Instance.GetAchievementKeeper("red").unlockGrade);
        Assert.Empty(Player.Exceptions);
    }

    static Vector3 Cursor => GameObject.Find("cursor").transform.position;
    /// <summary>
    /// D3 pads the number to three digits, so 5 gives level005.
    /// </summary>
    static Vector3 Level(int n) => GameObject.Find("level" + n.ToString("D3")).transform.position;
    static string PlayStage => GameObject.Find("objWindowPlay/txtStageNumber").GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void AfterAWinTheCursorMovesOnAndOpensThePlayWindow()
    {
        ToMap();
        World.Cmd("click play_bnt_play");
        World.Cmd("wait 3");
        Assert.Equal("Game", World.Scene);
        // Opening the success window directly and pressing next is expected to return to the map
        // with the cursor on level 2, the play window set to stage 2 and the start stage saved as
        // 2.
        UIManager.Instance.WindowOpen(UIManager.Instance.objWindowSuccess);
        World.Cmd("click success_bnt_next");
        World.Cmd("wait 3");
        Assert.Equal("StageSelect", World.Scene);
        Assert.Equal(Level(2), Cursor);
        Assert.Equal("Stage 2", PlayStage);
        Assert.Equal(2, Cm.GetStartStage());
        Assert.True(GameObject.Find("level002/btn") != null);

        // After level 4 is won the cursor moves to level 5, and the rate-us window is shown in
        // place of the play window.
        Won(4, 1);
        Assert.Equal(Level(5), Cursor);
        Assert.True(Open("objWindowRateus"));
        Assert.False(Open("objWindowPlay"));
        string o = Console(() => World.Cmd("click rateus_bnt_rate"));
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=", o);

        // After level 5 is won with 3 stars there is no rate-us window, the play window offers
        // stage 6 and level005 shows its third star.
        Won(5, 3);
        Assert.Equal(Level(6), Cursor);
        Assert.Equal("Stage 6", PlayStage);
        Assert.False(Open("objWindowRateus"));
        Assert.True(GameObject.Find("level005/star/star3/active") != null);
        // GetStageInfo(4) must still give 3 stars and score 1000 after level 5 is saved again with
        // 1 star and score 10.
        Cm.SaveCurrentStage(5, new CognitoManager.StageData { isOpened = true, star = 1, score = 10 });
        Assert.Equal((3, 1000), (Cm.GetStageInfo(4).star, Cm.GetStageInfo(4).score));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void EscapeClosesTheWindowThenGoesToTheTitle()
    {
        ToMap();
        // The first Escape closes the play window shown on arrival, the next closes settings
        // without leaving the map, and the third goes to the title after loading.
        World.Cmd("key Escape");
        Assert.False(Open("objWindowPlay"));
        World.Cmd("click bnt_setting");
        World.Cmd("key Escape");
        Assert.False(SettingManager.Instance.IsOpen);
        Assert.Equal("StageSelect", World.Scene);
        World.Cmd("key Escape");
        World.Cmd("wait 2");
        Assert.Equal("Title", World.Scene);
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// The first open window in this fixed order is returned, or "-" when none is open.
    /// </summary>
    static string Popup() => new[] { "objWindowStarterPack", "objWindowInvite", "objWindowMoregames", "objWindowChargeHeart", "objWindowPlay" }.FirstOrDefault(Open) ?? "-";

    static string Visits(int n)
    {
        string seen = "";
        for (int i = 0; i < n; i++) {
            Revisit();
            // Dropping the "objWindow" prefix makes the expected sequence read as short names.
            seen += Popup().Replace("objWindow", "") + " ";
        }
        return seen;
    }

    [Fact]
    public void EntryPopupsComeInTurn()
    {
        ToMap();
        Assert.Equal("objWindowPlay", Popup());
        Won(1, 3);
        // the first visit counted one step: the steps 1 2 3 | 4 5 6 | 7 8 0 | 1 2
        Assert.Equal("- - Invite - - Moregames - - StarterPack - - ", Visits(11));
        // bought: 3 | 4 5 6 | 7 8 0, then on from 4
        Cm.SetStartPack("purchased");
        Assert.Equal("Invite - - Moregames - - Invite - - Moregames ", Visits(10));
        Transform links = GameObject.Find("objWindowMoregames/links").transform;
        // Only the shiningslots link is left active in the more-games window, and clicking it
        // prints its store URL.
        Assert.Equal(new[] { "shiningslots" }, links.Cast<Transform>().Where(l => l.gameObject.activeSelf).Select(l => l.name));
        string o = Console(() => World.Cmd("click shiningslots"));
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.shiningslots&utm_source=com.example.match3&utm_medium=inapp&utm_content=moregamelink&utm_campaign=shiningslots", o);
        // With no hearts, re-entering the map is expected to show the heart charge window first.
        Cm.SetHearts(0);
        Revisit();
        Assert.Equal("objWindowChargeHeart", Popup());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void InviteWindowAsksFacebookForFriendsWhenLoggedIn()
    {
        ToMap();
        World.Cmd("click play_bnt_x");
        // Before any login, opening the invite window sends no friends request, and the select-all
        // toggle starts on.
        Assert.DoesNotContain("invitable_friends", Console(() => World.Cmd("click bnt_invite")));
        Assert.True(GameObject.Find("toggleSelectAll").GetComponent<Toggle>().isOn);
        // Two Escapes close the invite window and leave the map for the title, where bntGuest
        // leads back to the map.
        World.Cmd("key Escape");
        World.Cmd("key Escape");
        World.Cmd("click bntGuest");
        Assert.Equal("StageSelect", World.Scene);
        World.Cmd("click play_bnt_x");
        // Now the invite button prints a request for invitable friends, and the friend list is
        // expected to stay empty afterwards.
        Assert.Contains("Facebook: graph request me/invitable_friends", Console(() => World.Cmd("click bnt_invite")));
        Assert.Empty(FBFriendManager.Instance.friendList);
        Assert.Empty(Player.Exceptions);
    }
}
