/*
 * Plays levels through World commands and reaches the end screens by forcing state. Win tops up
 * every non-score mission and calls CheckWin; Lose zeroes the moves and calls CheckWin. Tests then
 * check windows, hearts, jewels, saved stages and the server's sync entries counted by SyncLogs.
 * Boosters, the Escape key order, settings kept across a reboot in the same folder, and the
 * self-playing test mode are covered as well.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// In the game: win (bonus, success window, save), loss (fail window, retry, +5 moves), boosters, escape, settings, test mode.
public class GameEndTests
{
    static GamePlay Gp => GamePlay.Instance;
    static UIManager Ui => UIManager.Instance;
    static CognitoManager Cm => CognitoManager.Instance;
    /// <summary>
    /// GameObject.Find finds only active objects, so this also works as a visibility check.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;
    /// <summary>
    /// Falls back to a TextMeshPro label when the object has no UI Text.
    /// </summary>
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>()?.text ?? GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Counts the successful-sync analytics lines that the server has logged.
    /// </summary>
    static int SyncLogs => HostProgram.server.Log.Count(l => l.Contains("\"Sync\"") && l.Contains("Success"));

    static void Play(int level, string path = null)
    {
        if (path != null) World.Boot(path);
        World.Cmd("click objPlayBnt");
        World.Cmd("wait 3");
        Cm.SetStartStage(level);
        World.Cmd("click play_bnt_play");
        World.Cmd("wait 6");
        Assert.Equal("Game", World.Scene);
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Equal(level, Gp.currentLevel);
    }

    static void Win()
    {
        // Uses the amount-minus-one form to finish each mission; score missions are left to play.
        foreach (Mission m in LevelData.requestMissions.Where(m => m.missionType != MissionType.score))
            MissionManager.Instance.AddScore(m.amount - 1, m.missionType);
        Gp.CheckWin();
    }

    static void Lose()
    {
        // With no moves left, CheckWin takes the loss path, and the fail window is up after two
        // seconds.
        Ui.SetLimitMoveText(0);
        Gp.CheckWin();
        World.Cmd("wait 2");
        Assert.True(Shown("objWindowFail"));
    }

    /// <summary>
    /// Collects items in row-major order, skipping holes and empty squares.
    /// </summary>
    static List<Item> Items(System.Func<Square, bool> where)
    {
        var list = new List<Item>();
        for (int r = 0; r < Map.Instance.maxRow; r++)
            for (int c = 0; c < Map.Instance.maxCol; c++) {
                Square s = Map.Instance.GetSquare(r, c);
                if (s.squareType != SquareType.none && s.GetItem() != null && where(s)) list.Add(s.GetItem());
            }
        return list;
    }

    [Fact]
    public void WinTurnsMovesIntoBonusShowsResultSavesBestStageGivesHeartBackAndSyncs()
    {
        World.Boot();
        Play(1);
        Assert.Equal(4, Cm.GetHearts());
        int syncs = SyncLogs;
        Win();
        // Winning with moves left turns them into the bonus phase, which spends the moves over the
        // next minute.
        Assert.Equal(GameState.BonusPlaying, Gp.currentState);
        World.Cmd("wait 3");
        Assert.InRange(Gp.LimitMoves, 1, 24);
        World.Cmd("wait 60");
        Assert.Equal(0, Gp.LimitMoves);
        Assert.True(Shown("objWindowSuccess"));
        int score = MissionManager.Instance.GetMission(MissionType.score).amount, percent = Gp.GetScorePercent();
        // Stars are percent / 100 with integer division; for example, 250% gives 2 stars, the
        // success animation's Level and the stage's saved star count.
        Assert.True(percent >= 100);
        Assert.Equal(score.ToString("N0"), Text("txt_score"));
        Assert.Equal("Stage 1", Text("txt_stage"));
        Assert.Equal(percent + "%", Text("txt_percent"));
        Assert.Equal(percent / 100, Ui.objWindowSuccess.GetComponent<Animator>().GetInteger("Level"));
        // A win gives back the heart that the start took.
        Assert.Equal(5, Cm.GetHearts());
        Assert.Equal(score, Cm.GetStageInfo(0).score);
        Assert.Equal(percent / 100, Cm.GetStageInfo(0).star);
        Assert.True(Cm.GetStageInfo(1).isOpened);
        Assert.Equal(percent / 100, AchievementsManager.Instance.GetAchievementKeeper(AchievementType.stars).count);
        // A win triggers exactly one sync.
        Assert.Equal(syncs + 1, SyncLogs);

        // replay restarts the level; a poorer win (no moves left: no bonus) keeps the best score and stars
        World.Cmd("click success_bnt_replay");
        World.Cmd("wait 5");
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Equal(25, Gp.LimitMoves);
        Assert.Equal(4, Cm.GetHearts());
        // Winning with no moves left skips the bonus, which gives 0%.
        Ui.SetLimitMoveText(0);
        Win();
        World.Cmd("wait 3");
        Assert.True(Shown("objWindowSuccess"));
        Assert.Equal("0%", Text("txt_percent"));
        Assert.Equal(score, Cm.GetStageInfo(0).score);
        Assert.Equal(percent / 100, Cm.GetStageInfo(0).star);
        World.Cmd("click success_bnt_next");
        World.Cmd("wait 4");
        Assert.Equal("StageSelect", World.Scene);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void LossShowsMissionsLeftBuysFiveMovesOrOpensTheShopAndRetriesWhileHeartsLast()
    {
        World.Boot();
        Play(1);
        Lose();
        Assert.Contains("mission_fail(Clone)/point: 15 [red]", World.Cmd("show"));
        Assert.True(Shown("fail_bnt_retry") && Shown("fail_bnt_move5") && !Shown("fail_bnt_endgame"));
        // Buying five moves costs 9 jewels: 10 − 9 leaves 1.
        Assert.Equal(10, Cm.GetJewels());
        World.Cmd("click fail_bnt_move5");
        Assert.Equal(1, Cm.GetJewels());
        Assert.Equal(5, Gp.LimitMoves);
        Assert.Equal("5", Ui.txtLimitAmount.text);
        Assert.False(Shown("objWindowFail"));
        Assert.Equal(GameState.Playing, Gp.currentState);

        // With only 1 jewel, the same button opens the jewel shop in place of the fail window, and
        // closing the shop brings the fail window back.
        Lose();
        World.Cmd("click fail_bnt_move5");
        Assert.True(Shown("objWindowJewelShop"));
        Assert.False(Shown("objWindowFail"));
        Assert.Equal(1, Cm.GetJewels());
        World.Cmd("click jewelshop_bnt_x");
        Assert.True(Shown("objWindowFail") && Shown("fail_bnt_retry"));
        World.Cmd("click fail_bnt_move5");
        // Without a paid purchase, the pack changes nothing; once paid, it adds 10 jewels, giving
        // 11.
        World.Cmd("click extra_pack");
        Assert.Equal(1, Cm.GetJewels());
        UnityEngine.Purchasing.TestStore.PayNextPurchase();
        World.Cmd("click extra_pack");
        World.Cmd("wait 2");
        Assert.Equal(11, Cm.GetJewels());
        Assert.True(Shown("objWindowFail") && !Shown("objWindowJewelShop") && !Shown("objWindowLoading"));

        World.Cmd("click fail_bnt_retry");
        World.Cmd("wait 4");
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Equal(25, Gp.LimitMoves);
        // A retry spends another heart.
        Assert.Equal(3, Cm.GetHearts());

        Lose();
        // With no hearts, retry leads back to stage select instead of the level.
        Cm.SetHearts(0);
        World.Cmd("click fail_bnt_retry");
        World.Cmd("wait 4");
        Assert.Equal("StageSelect", World.Scene);

        Play(1);
        Lose();
        World.Cmd("click fail_bnt_x");
        World.Cmd("wait 4");
        Assert.Equal("StageSelect", World.Scene);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void BoostersUnlockByLevelClearTheirTargetsCountDownAndSellMoreForJewels()
    {
        string path = World.Boot();
        Play(1);
        // On level 1 every booster button is locked, and the spoon shows it unlocks at level 25.
        Assert.All(Gp.bntItems, b => Assert.False(b.interactable));
        Assert.Contains("item_spoon/txtlocklevel: Lv.25", World.Cmd("show"));
        World.Cmd("key Escape");
        World.Cmd("click exit_bnt_exit");
        World.Cmd("click fail_bnt_endgame");
        World.Cmd("wait 3");

        Play(49);
        Assert.All(Gp.bntItems, b => Assert.True(b.interactable));
        // Each booster maps the tapped square to a test for the squares it clears: the spoon
        // clears its row, the cane its colour, and the pudding the 3 by 3 block around it.
        var effects = new Dictionary<string, System.Func<Square, System.Func<Square, bool>>> {
            ["spoon"] = t => s => s.Row == t.Row,
            ["cane"] = t => s => s.GetItem().itemType == t.GetItem().itemType,
            ["pudding"] = t => s => System.Math.Abs(s.Row - t.Row) <= 1 && System.Math.Abs(s.Col - t.Col) <= 1,
        };
        foreach (var e in effects) {
            Square target = Map.Instance.GetSquare(3, 4);
            // Both lists are taken before the tap. Requiring some kept items to survive shows that
            // the booster did not clear the whole board.
            List<Item> hit = Items(effects[e.Key](target)), kept = Items(s => !effects[e.Key](target)(s));
            World.Cmd("click bnt_" + e.Key);
            Assert.Equal(GameState.ItemMode, Gp.currentState);
            World.Cmd("tap 3 4");
            World.Cmd("wait 6");
            Assert.Equal(GameState.Playing, Gp.currentState);
            List<Item> now = Items(s => true);
            Assert.DoesNotContain(now, i => hit.Contains(i));
            Assert.Contains(now, i => kept.Contains(i));
            // One use spends one of the 2 charges that level 49 starts with, as the Escape test
            // shows.
            Assert.Equal(1, Cm.GetItemCount("item_" + e.Key));
            Assert.Equal("1", GameObject.Find("item_" + e.Key).transform.Find("count").GetComponent<TextMeshProUGUI>().text);
        }
        Assert.Equal(1, AchievementsManager.Instance.GetAchievementKeeper(AchievementType.item_spoon).count);

        ItemType colour = Map.Instance.GetSquare(3, 4).GetItem().itemType;
        ItemNormal full = (ItemNormal)Map.Instance.GetSquare(3, 4).GetItem();
        // Fruits of the tapped colour gain one point, but never beyond maxPointPerItem. This fruit
        // is already at the cap and keeps showing it.
        full.Point = Gp.maxPointPerItem;
        var points = Items(s => s.CanMoveItemOut()).ToDictionary(i => i, i => ((ItemNormal)i).Point);
        World.Cmd("click bnt_plus1");
        World.Cmd("tap 3 4");
        Assert.All(points, p => Assert.Equal(System.Math.Min(p.Value + (p.Key.itemType == colour ? 1 : 0), Gp.maxPointPerItem), ((ItemNormal)p.Key).Point));
        ItemObject fullObject = (ItemObject)typeof(Item).GetField("itemObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(full);
        Assert.Equal("+" + Gp.maxPointPerItem, fullObject.transform.Find("point").GetComponent<Text>().text);
        Assert.Equal(1, Cm.GetItemCount("item_plus1"));

        Cm.SetItems("item_spoon", 0);
        Gp.SetInitItems(false);
        World.Cmd("click bnt_spoon");
        Assert.True(Shown("objWindowItemBuy"));
        // With no spoons left, the button opens the buy window at 19 jewels; with too few jewels,
        // buying opens the jewel shop.
        Assert.Equal("19", Text("price"));
        World.Cmd("click bnt_buy");
        Assert.True(Shown("objWindowJewelShop"));
        World.Cmd("click jewelshop_bnt_x");
        Assert.True(Shown("objWindowItemBuy"));
        Cm.SetJewels(30);
        World.Cmd("click bnt_buy");
        // With 30 jewels the purchase leaves 11 and adds 3 spoons.
        Assert.Equal(11, Cm.GetJewels());
        Assert.Equal(3, Cm.GetItemCount("item_spoon"));
        Assert.False(Shown("objWindowItemBuy"));
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void EscapeClosesSettingsThenItemModeThenTheWindowElseOpensExitWhichEndsThroughTheFailWindow()
    {
        World.Boot();
        Play(49);
        World.Cmd("click bnt_setting");
        // Escape closes the open layer first: settings, then item mode. Leaving item mode spends
        // no spoon.
        World.Cmd("key Escape");
        Assert.False(SettingManager.Instance.IsOpen);
        World.Cmd("click bnt_spoon");
        World.Cmd("key Escape");
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Equal(2, Cm.GetItemCount("item_spoon"));
        // With nothing open, Escape shows the exit window and a second Escape closes it.
        World.Cmd("key Escape");
        Assert.True(Shown("objWindowEnd"));
        World.Cmd("key Escape");
        Assert.False(Shown("objWindowEnd"));
        Assert.Equal(GameState.Playing, Gp.currentState);
        World.Cmd("key Escape");
        World.Cmd("click exit_bnt_exit");
        // Leaving through the exit window shows a fail window with only the end-game button, and
        // logs an endgameinmenu line.
        Assert.True(Shown("objWindowFail") && Shown("fail_bnt_endgame"));
        Assert.False(Shown("fail_bnt_retry") || Shown("fail_bnt_move5"));
        Assert.Contains(HostProgram.server.Log, l => l.Contains("endgameinmenu"));
        World.Cmd("click fail_bnt_endgame");
        World.Cmd("wait 4");
        Assert.Equal("StageSelect", World.Scene);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void SettingsMenuOpensClosesAndSavesMusicEffectsAndNotifications()
    {
        string path = World.NewFolder();
        // Each boot reuses the same folder, so the saved settings carry over. Single throws unless
        // exactly one source plays bgm_game.
        System.Func<AudioSource> boot = () => {
            HostProgram.Boot(path);
            Player.Run(3);
            Play(1);
            return Object.FindObjectsOfType<AudioSource>().Single(a => a.clip.name == "bgm_game");
        };
        AudioSource music = boot();
        Assert.True(music.isPlaying);
        Assert.NotEmpty(UTNotifications.Manager.Instance.Scheduled);
        World.Cmd("click bnt_setting");
        Assert.True(SettingManager.Instance.IsOpen && Shown("setting_alpha"));
        World.Cmd("click bnt_bgsound");
        Assert.False(music.isPlaying);
        World.Cmd("click bnt_effectsound");
        World.Cmd("click bnt_notification");
        Assert.Empty(UTNotifications.Manager.Instance.Scheduled);
        Assert.True(SettingManager.Instance.objMenuBGDisable.activeSelf && SettingManager.Instance.objMenuEffectDisable.activeSelf && SettingManager.Instance.objMenuNotiDisable.activeSelf);
        World.Cmd("click setting_alpha");
        Assert.False(SettingManager.Instance.IsOpen);

        music = boot();
        // GetBool defaults to true for the notification key, so reading false means the off
        // setting was saved.
        Assert.False(SoundEffect.Instance.bBgSound || SoundEffect.Instance.bEffectSound || ObscuredPrefs.GetBool("keySettingNoti", true));
        Assert.False(music.isPlaying);
        Assert.Empty(UTNotifications.Manager.Instance.Scheduled);
        Assert.True(SettingManager.Instance.objMenuBGDisable.activeSelf && SettingManager.Instance.objMenuNotiDisable.activeSelf);
        World.Cmd("click bnt_setting");
        World.Cmd("click bnt_bgsound");
        Assert.True(music.isPlaying);
        Assert.True(ObscuredPrefs.GetBool("bgSound"));
        // Pressing the settings button while the menu is open closes it.
        World.Cmd("click bnt_setting");
        Assert.False(SettingManager.Instance.IsOpen);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TestModePlaysTheLoadedLevelByItselfAndShowsWinsAndPercent()
    {
        World.Boot();
        Play(1);
        try {
            // The static test-mode flag is reset in the finally block, so later tests do not run
            // in test mode.
            GamePlay.isMEMode = true;
            LevelData.LoadDataFromLocalJSON(1);
            // Plays level 1 three times by itself.
            Gp.StartLevel(1, 3);
            World.Cmd("wait 600");
            Assert.Equal(GameState.TestResult, Gp.currentState);
            Assert.True(Shown("objWindowMETestResult"));
            Assert.Equal("TestCount : 3", Gp.txtMETestCount.text);
            int wins = int.Parse(Gp.txtMEWinCount.text.Replace("WinCount : ", ""));
            // The percent uses integer division; for example, 2 wins gives 200 / 3 = 66.
            Assert.StartsWith("Percent : " + wins * 100 / 3 + "%", Gp.txtMEPercent.text);
        } finally {
            GamePlay.isMEMode = false;
        }
        Assert.Empty(Player.Exceptions);
    }
}
