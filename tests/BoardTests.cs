/*
 * Drives the match-three board through the World and Player harness: level start, swaps and
 * refills, matches of four and five, crosses, combos, the crocodile, lava, bag and ice obstacles,
 * hints, idle moves and reshuffling. Most tests start a level with Play, overwrite the board with
 * Fill, place a few fruits with Put, then Swap and run frames. They then assert on squares,
 * mission amounts, moves left and Player.Exceptions. Every helper goes through the shared GamePlay
 * and Map singletons, so each step reads the board that the previous Fill, Put or Swap left
 * behind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level start and the board: swaps, special matches and combos, obstacles, hint, idle moves, reshuffle.
public class BoardTests
{
    static GamePlay Gp => GamePlay.Instance;
    static Map M => Map.Instance;
    static Square Sq(int r, int c) => M.GetSquare(r, c);
    static int Moves => Gp.LimitMoves;
    static int Got(MissionType t) => MissionManager.Instance.GetMission(t).amount;
    /// <summary>
    /// Reads the private itemObject field by reflection. Tests compare the result with == null to
    /// show that an item's visual object is gone, which in Unity also holds for a destroyed object.
    /// </summary>
    static ItemObject Obj(Item i) => (ItemObject)typeof(Item).GetField("itemObject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(i);
    /// <summary>
    /// Walks every index in row-major order, with row i / maxCol and column i % maxCol. With maxCol
    /// 8, index 13 is square (1,5). Squares of type none are left out, so callers never see holes.
    /// </summary>
    static IEnumerable<Square> All() => Enumerable.Range(0, M.maxRow * M.maxCol).Select(i => Sq(i / M.maxCol, i % M.maxCol)).Where(s => s.squareType != SquareType.none);
    /// <summary>
    /// Gives a colour only for normal fruit. A null square, an obstacle or an empty square all give
    /// null, so such cells never count toward a line, including the cells AnyLine looks at past the
    /// last row or column.
    /// </summary>
    static ItemType? T(int r, int c) => Sq(r, c) != null && Sq(r, c).GetItem() is ItemNormal ? Sq(r, c).GetItem().itemType : (ItemType?)null;

    /// <summary>
    /// Follows the player's path: title play button, stage select, the chosen stage, then the goal
    /// popup, which closes itself during the second wait.
    /// </summary>
    static void Play(int level)
    {
        World.Boot();
        World.Cmd("click objPlayBnt");
        World.Cmd("wait 3");
        CognitoManager.Instance.SetStartStage(level);
        World.Cmd("click play_bnt_play");
        World.Cmd("wait 6");
        Assert.Equal(GameState.Playing, Gp.currentState);
        Assert.Equal(level, Gp.currentLevel);
    }

    /// <summary>
    /// Drops the current item at once before generating the new one, so the square never holds two
    /// items and the old item is not animated away.
    /// </summary>
    static void Put(int r, int c, ItemType t)
    {
        Square s = Sq(r, c);
        s.RemoveItemImmediatly();
        M.GenItem(s, t).NormalIn(s);
    }

    // Every fruit by the pattern (col + 2 row) mod 5: no line and no move; obstacles stay. One move
    // is left at the top right (7,7 with 6,7) unless noMove.
    static void Fill(bool noMove = false)
    {
        // Obstructions are skipped, so obstacles keep their squares. Worked pattern: row 0 gets
        // types 0,1,2,3,4,0,1,2 and row 1 is shifted by 2, giving 2,3,4,0,1,2,3,4. A type repeats
        // only every five columns, and every five rows, because 2·5 ≡ 0 mod 5.
        foreach (Square s in All()) if (!(s.GetItem() is ItemObstruction)) Put(s.Row, s.Col, (ItemType)((s.Col + 2 * s.Row) % 5));
        if (!noMove) Put(7, 6, ItemType.blue);
        // Lets one frame pass after the replacements, before the caller acts on the board.
        Player.Frame();
    }

    /// <summary>
    /// Checking only the two cells to the right and the two below is enough, because every run of
    /// three has a leftmost or topmost fruit that starts it.
    /// </summary>
    static bool AnyLine() => All().Any(s => T(s.Row, s.Col) is ItemType t
        && (T(s.Row, s.Col + 1) == t && T(s.Row, s.Col + 2) == t || T(s.Row + 1, s.Col) == t && T(s.Row + 2, s.Col) == t));

    /// <summary>
    /// Calls ItemNormal.Swap directly instead of going through input, then runs the frames in which
    /// the match, drop and refill happen. With seconds 0 the caller can follow the cascade frame by
    /// frame with Until. The cast throws if the first square does not hold normal fruit.
    /// </summary>
    static void Swap(int r, int c, int r2, int c2, float seconds = 6)
    {
        ((ItemNormal)Sq(r, c).GetItem()).Swap(Sq(r2, c2));
        Player.Run(seconds);
    }

    /// <summary>
    /// Describes a settled board: every square filled, no line left over, and the game back in
    /// Playing.
    /// </summary>
    static void Full()
    {
        Assert.All(All(), s => Assert.NotNull(s.GetItem()));
        Assert.False(AnyLine());
        Assert.Equal(GameState.Playing, Gp.currentState);
    }

    [Fact]
    public void LevelStartSpendsAHeartLoadsTheMapShowsTheGoalThatClosesItselfAndPlaysMusic()
    {
        World.Boot();
        World.Cmd("click objPlayBnt");
        World.Cmd("wait 3");
        World.Cmd("click play_bnt_play");
        Player.Run(1.5f);
        // After 1.5 seconds the goal window is still open and the game sits in the Popup state.
        Assert.True(Gp.currentState == GameState.Popup && Ui.objWindowGoal.activeSelf);
        Assert.Contains("text objWindowGoal/txt_title: GOAL", World.Cmd("show"));
        World.Cmd("wait 4");
        string shown = World.Cmd("show");
        Assert.False(Ui.objWindowGoal.activeSelf);
        Assert.Equal(GameState.Playing, Gp.currentState);
        // Starting the level took a heart, leaving 4.
        Assert.Equal(4, CognitoManager.Instance.GetHearts());
        Assert.Contains("text Canvas/txtLimitAmount: 25", shown);
        Assert.Contains("text mission_top(Clone)/point: 0/15 [red]", shown);
        Assert.Equal("bgm_game", typeof(SoundEffect).GetField("currentLoopSound", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SoundEffect.Instance));
        Full();
        // Each board row renders as one 8-character line after the "board:" marker, so 8 such
        // lines mean 8 rows of 8 cells.
        Assert.Equal(8, shown.Split('\n').SkipWhile(l => l != "board:").Skip(1).Count(l => l.Length == 8));

        // StartLevel restarts directly, without the menus. Level 6 has a 7 by 7 map with only 5
        // usable squares in row 0.
        foreach (int level in new[] { 2, 3, 4, 5, 6, 49 }) {
            Gp.StartLevel(level);
            Player.Run(6);
            Full();
            if (level == 6) Assert.Equal(new[] { 7, 7, 5 }, new[] { M.maxRow, M.maxCol, All().Count(s => s.Row == 0) });
        }
        // With no hearts left, starting a level does not take the count below zero.
        CognitoManager.Instance.SetHearts(0);
        Gp.StartLevel(1);
        Assert.Equal(0, CognitoManager.Instance.GetHearts());
        // Player.Exceptions collects what was thrown during the frames; each test ends by
        // requiring it to be empty.
        Assert.Empty(Player.Exceptions);
    }


    // Row 0: r r . r with a green at col 2 (pattern rows above); returns the three reds.
    static List<Item> ReadyRow0()
    {
        // Fill comes first so that the rest of the board cannot react. The returned list holds
        // items, not squares, so later checks can prove those exact objects left the board.
        Fill();
        Put(0, 1, ItemType.red); Put(0, 2, ItemType.green); Put(0, 3, ItemType.red);
        return new[] { 0, 1, 3 }.Select(c => Sq(0, c).GetItem()).ToList();
    }

    [Fact]
    public void SwapOnLevel1RemovesTheMatchRefillsTheColumnsCountsScoreAndMissionAndSpendsOneMove()
    {
        Play(1);
        List<Item> reds = ReadyRow0();
        Assert.False(AnyLine());
        Swap(0, 3, 0, 2);
        // One move spent out of the level's 25.
        Assert.Equal(24, Moves);
        Assert.True(World.Playing("explosion"));
        // The checks use at least rather than equal, because the refill can cascade into further
        // matches that add more.
        Assert.True(Got(MissionType.score) >= 3 * 500 + 500);
        Assert.True(Got(MissionType.red) >= 3);
        Assert.DoesNotContain(All(), s => reds.Contains(s.GetItem()));
        Assert.All(reds, i => Assert.True(Obj(i) == null));
        Full();
        Assert.Contains("text mission_top(Clone)/point: " + Got(MissionType.red) + "/15", World.Cmd("show"));

        // Exactly the goal: done, with its check box shown until it is turned off.
        MissionManager.Instance.AddScore(15 - Got(MissionType.red) - 1, MissionType.red);
        Mission red = MissionManager.Instance.GetMission(MissionType.red);
        Assert.True(MissionManager.Instance.GetSuccess(MissionType.red));
        Assert.True(red.mCheckBox.activeSelf);
        red.SetCheckBox(false);
        Assert.False(red.mCheckBox.activeSelf);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TwoTapsOrADragSwapNeighbours_ASwapWithoutMatchGoesBackAndSpendsNothing()
    {
        Play(1);
        ReadyRow0();
        Item green = Sq(0, 2).GetItem();
        // The first tap only selects a fruit and shows the cursor; the second tap on a neighbour
        // makes the swap.
        World.Cmd("tap 0 3");
        Assert.True(Gp.outline_cursor.activeSelf);
        World.Cmd("tap 0 2");
        Player.Run(4);
        Assert.Equal(24, Moves);
        // The green was not part of the match, so it simply traded places and is still the same
        // object.
        Assert.Same(green, Sq(0, 3).GetItem());

        ReadyRow0();
        World.Cmd("drag 0 3 0 2");
        Player.Run(4);
        // The drag made the same kind of matching swap and spent a second move.
        Assert.Equal(23, Moves);
        Full();

        Fill();
        List<Item> before = All().Select(q => q.GetItem()).ToList();
        int score = Got(MissionType.score);
        // The board now has no line, so this drag swaps back. The tap at (4,6) is two columns from
        // (4,4), so it makes no swap and a selection stays shown.
        World.Cmd("drag 4 4 5 4");
        World.Cmd("tap 4 4");
        World.Cmd("tap 4 6");
        Assert.True(Gp.outline_cursor.activeSelf);
        World.Cmd("tap 4 5");
        // Compares item identities square by square, which shows that nothing was destroyed or
        // moved.
        Assert.Equal(before, All().Select(q => q.GetItem()));
        Assert.Equal(23, Moves);
        Assert.Equal(score, Got(MissionType.score));
        Assert.Empty(Player.Exceptions);
    }


    static bool Until(System.Func<bool> f, float seconds = 3)
    {
        // Checks f, and on false advances one frame, for up to seconds·60 frames: the default 3
        // seconds gives 180 checks. It returns false if f never held.
        for (int i = 0; i < seconds * 60; i++, Player.Frame()) if (f()) return true;
        return false;
    }

    /// <summary>
    /// Throws if the square does not hold normal fruit.
    /// </summary>
    static int Point(int r, int c) => ((ItemNormal)Sq(r, c).GetItem()).Point;

    [Fact]
    public void MatchOf4ShowsItsLineAndPointsTheRow_CrossScoresItsBonus_MatchOf5ClearsTheColour()
    {
        Play(1);
        // Fixes the points given to the rest of the row, so the exact values asserted below do not
        // depend on chance.
        Gp.neighborPointProbability = 100;
        // Raises the red goal so that the many reds cleared in this test cannot complete the red
        // mission.
        LevelData.GetMission(MissionType.red).amount = 99;
        ReadyRow0();
        // Moving this red up into the gap at (0,2) makes the run of four.
        Put(1, 2, ItemType.red);
        int score = Got(MissionType.score);
        ((ItemNormal)Sq(1, 2).GetItem()).Swap(Sq(0, 2));
        Assert.True(Until(() => Gp.particleList[1].activeSelf));
        Player.Run(6);
        Assert.True(Got(MissionType.score) - score >= 4 * 500 + 1500);
        // The cells to the right of the run got their points: 3 at column 4, then 2 at each of
        // columns 5 to 7. The label checked next shows that same value.
        Assert.Equal(new[] { 3, 2, 2, 2 }, new[] { Point(0, 4), Point(0, 5), Point(0, 6), Point(0, 7) });
        Assert.Equal("+3", Obj(Sq(0, 4).GetItem()).transform.Find("point").GetComponent<Text>().text);
        Full();

        ReadyRow0();
        Put(1, 2, ItemType.red); Put(2, 2, ItemType.red);
        // The red from (0,3) lands on the corner at (0,2). It joins the reds in columns 0 and 1
        // and the reds in rows 1 and 2 into a shape of five; the list records those five items.
        List<Item> cross = new[] { Sq(0, 0), Sq(0, 1), Sq(0, 3), Sq(1, 2), Sq(2, 2) }.Select(q => q.GetItem()).ToList();
        score = Got(MissionType.score);
        ((ItemNormal)Sq(0, 3).GetItem()).Swap(Sq(0, 2));
        Assert.True(Until(() => Gp.particleList[3].activeSelf));
        Player.Run(6);
        Assert.True(Got(MissionType.score) - score >= 5 * 500 + 2500);
        Assert.DoesNotContain(All(), q => cross.Contains(q.GetItem()));
        // Two matching swaps so far: 25 − 2.
        Assert.Equal(23, Moves);
        Full();

        ReadyRow0();
        // The green at (0,5) ends the row at five reds in columns 0 to 4, once (1,2) moves up.
        Put(0, 4, ItemType.red); Put(0, 5, ItemType.green); Put(1, 2, ItemType.red);
        List<Item> reds = All().Where(q => T(q.Row, q.Col) == ItemType.red).Select(q => q.GetItem()).ToList();
        // More than eight reds on the board shows that the colour clear reaches beyond the five in
        // the line.
        Assert.True(reds.Count > 8);
        score = Got(MissionType.score);
        Swap(1, 2, 0, 2);
        // Every red on the board counts toward the score, not only the five in the run.
        Assert.True(Got(MissionType.score) - score >= reds.Count * 500 + 5000);
        Assert.DoesNotContain(All(), q => reds.Contains(q.GetItem()));
        Assert.Equal(22, Moves);

        // A run of four that reaches the right edge or the top, found after a drop, counts once.
        Gp.neighborPointProbability = 0;
        foreach (bool across in new[] { true, false }) {
            Fill();
            // Places four reds either along row 7 in columns 4 to 7, or down column 7 in rows 4 to
            // 7, so the run ends at the board's edge.
            for (int i = 4; i < 8; i++) if (across) Put(7, i, ItemType.red); else Put(i, 7, ItemType.red);
            Player.Frame();
            // Seeds Unity's random generator so the refill is the same on every run, which keeps
            // the exact score check stable.
            Random.InitState(7);
            score = Got(MissionType.score);
            int rounds = Gp.explosionCount;
            // No swap is made here, so the match search is started by hand.
            M.StartCoroutine(M.CheckCombine());
            Player.Run(6);
            // explosionCount goes up once per removal round; a difference of 1 shows the run was
            // found a single time.
            Assert.Equal(1, Gp.explosionCount - rounds);
            Assert.Equal(4 * 500 + 1500, Got(MissionType.score) - score);
        }

        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AChainOfThreeRemovalsShowsTheComboBanner()
    {
        Play(1);
        ReadyRow0();
        // These fruits sit under and beside the run that gets cleared. As items drop into the
        // emptied row, they form further matches, making a chain of three removals.
        Put(1, 2, ItemType.green); Put(2, 2, ItemType.blue); Put(1, 3, ItemType.blue);
        Swap(0, 3, 0, 2, 0);
        Animator combo = Gp.objCombo.GetComponent<Animator>();
        // Swap was given 0 seconds, so this poll runs the frames of the cascade while watching for
        // the banner.
        Assert.True(Until(() => Gp.objCombo.activeSelf, 6));
        Assert.Equal((int)ComboType.Great, combo.GetInteger("State"));
        Assert.Equal(0, Gp.explosionCount);
        Player.Run(3);
        // The banner hides itself, and its Animator state goes back to 0.
        Assert.False(Gp.objCombo.activeSelf);
        Assert.Equal(0, combo.GetInteger("State"));

        ReadyRow0();
        Swap(0, 3, 0, 2, 0);
        // A single match with nothing prepared below shows no banner within 6 seconds.
        Assert.False(Until(() => Gp.objCombo.activeSelf, 6));
        Assert.Empty(Player.Exceptions);
    }


    /// <summary>
    /// The top sprite's name shows how many layers the item has left, for example crocodile_3.
    /// </summary>
    static string Top(Item i) => Obj(i).ObjItem.GetComponent<Image>().sprite.name;
    static List<Square> Of(ItemType t) => All().Where(q => q.GetItem() != null && q.GetItem().itemType == t).ToList();

    [Fact]
    public void ACrocodileLosesALayerForEachNeighbouringMatchAndCountsItsMissionOnTheLast()
    {
        Play(2);
        // Level 2 starts with a crocodile at (0,1). Fill keeps obstructions, so it stays there
        // through every round below.
        Item croc = Sq(0, 1).GetItem();
        Assert.Equal(ItemType.crocodile, croc.itemType);
        Assert.Equal("crocodile_3", Top(croc));
        foreach (string left in new[] { "crocodile_2", "crocodile_1", null }) {
            Fill();
            // Swapping (2,2) up makes a red row in columns 0 to 2 of row 1, directly under the
            // crocodile.
            Put(1, 0, ItemType.red); Put(1, 1, ItemType.red); Put(2, 2, ItemType.red);
            Swap(2, 2, 1, 2);
            // Each match strips one layer, 3 to 2 to 1. The mission counts only when the last
            // layer goes.
            Assert.Equal(left == null ? 1 : 0, Got(MissionType.crocodile));
            if (left != null) Assert.Equal(left, Top(Sq(0, 1).GetItem()));
        }
        // The crocodile's square now holds normal fruit, and the crocodile's visual object is
        // destroyed.
        Assert.True(Sq(0, 1).GetItem() is ItemNormal && Obj(croc) == null);
        Assert.Equal(2, Of(ItemType.crocodile).Count);
        // Three swaps: 25 − 3.
        Assert.Equal(22, Moves);
        Full();

        // No fruit mission, yet the mission share is set: new fruits come from the level's kinds.
        LevelData.puzzleProbability[0] = 100;
        LevelData.limitLimitKind.Remove(ItemType.red);
        M.InitItemProbability();
        Fill();
        foreach (Square q in All()) if (q.GetItem() is ItemNormal) M.IncreaseCount(q.GetItem().itemType);
        List<Item> before = All().Select(q => q.GetItem()).ToList();
        Swap(6, 7, 7, 7);
        List<Item> fresh = All().Select(q => q.GetItem()).Where(i => !before.Contains(i)).ToList();
        Assert.NotEmpty(fresh);
        // Red was removed from the level's kinds and the probabilities were rebuilt, so none of
        // the new fruits is red.
        Assert.DoesNotContain(fresh, i => i.itemType == ItemType.red);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void LavaSpreadsEveryTurnAndMeltsNextToAMatch()
    {
        Play(3);
        // Level 3 starts with three lava items.
        Assert.Equal(3, LevelData.GetMission(MissionType.lava).amount);
        Fill();
        // A swap that clears nothing lets lava spread once. A new lava item appears in row 0, and
        // the lava mission's amount follows the count to 4.
        Swap(6, 7, 7, 7);
        Assert.Equal(new[] { 0, 2, 3, 7 }, Of(ItemType.lava).Where(q => q.Row == 0).Select(q => q.Col));
        Assert.Equal(4, Of(ItemType.lava).Count);
        Assert.Equal(4, LevelData.GetMission(MissionType.lava).amount);
        Assert.Contains("text mission_top(Clone)/point: 4 [lava_mission]", World.Cmd("show"));

        Fill();
        Put(1, 4, ItemType.red); Put(2, 5, ItemType.red);
        Swap(2, 5, 1, 5);
        // The match melted the lava at column 3. That turn nothing spread: 4 − 1 leaves 3.
        Assert.Equal(new[] { 0, 2, 7 }, Of(ItemType.lava).Select(q => q.Col));
        Assert.Equal(3, LevelData.GetMission(MissionType.lava).amount);
        Assert.Equal(1, Got(MissionType.lava));

        Fill();
        Swap(6, 7, 7, 7);
        // A quiet turn spreads again, bringing the count back to 4.
        Assert.Equal(4, Of(ItemType.lava).Count);
        Assert.Equal(22, Moves);

        Fill();
        Put(1, 2, ItemType.green); Put(2, 3, ItemType.green); Put(1, 4, ItemType.green);
        Swap(1, 4, 1, 3);
        // A second melt raises the lava mission to 2.
        Assert.Equal(new[] { 0, 6, 7 }, Of(ItemType.lava).Select(q => q.Col));
        Assert.Equal(2, Got(MissionType.lava));
        Full();
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void BagsJumpEveryFifthTurnAndEatTheMissionFruitsAroundThem()
    {
        Play(4);
        List<Item> bags = Of(ItemType.bag).Select(q => q.GetItem()).ToList();
        // Level 4 places two bags at (3,5) and (4,2); the list keeps their order for every later
        // check.
        Assert.Equal(new[] { (3, 5), (4, 2) }, bags.Select(b => (b.Row, b.Col)));
        for (int turn = 1; turn <= 4; turn++) {
            Fill();
            Swap(6, 7, 7, 7);
            Assert.Equal(new[] { (3, 5), (4, 2) }, bags.Select(b => (b.Row, b.Col)));
        }
        Fill();
        ((ItemNormal)Sq(6, 7).GetItem()).Swap(Sq(7, 7));
        Assert.True(Until(() => bags[0].Row != 3 || bags[0].Col != 5, 6));
        // While the bag is mid-jump, every movable neighbour of its new square is refilled with
        // green and recorded. After the run these items must be gone.
        List<Item> eaten = bags[0].GetStaysquare().GetNeighbors().Where(q => q.CanMoveItemOut()).Select(q => { Put(q.Row, q.Col, ItemType.green); return q.GetItem(); }).ToList();
        Player.Run(6);
        Assert.NotEqual((4, 2), (bags[1].Row, bags[1].Col));
        Assert.NotEmpty(eaten);
        Assert.All(eaten, i => Assert.True(Obj(i) == null));
        Assert.DoesNotContain(All(), q => eaten.Contains(q.GetItem()));
        // The same two bag objects are still on the board, in their original order.
        Assert.Equal(bags, Of(ItemType.bag).Select(q => q.GetItem()).OrderBy(b => bags.IndexOf(b)));
        // Five moves: 25 − 5.
        Assert.Equal(20, Moves);
        Full();

        // One free square for two bags: the first jumps there, the other stays.
        Square free = All().First(q => q.GetItem() is ItemNormal);
        List<Square> was = bags.Select(b => b.GetStaysquare()).ToList();
        // Freezing every other square leaves a single target for the jumps.
        foreach (Square q in All()) if (q != free) q.squareType = SquareType.frozen;
        CumberEvent ev = CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_bag);
        // Starts the private bag-event coroutine through reflection, so a jump happens without
        // playing five more moves.
        M.StartCoroutine((System.Collections.IEnumerator)typeof(CumberEvent).GetMethod("OnEventBag", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ev, null));
        Player.Run(3);
        Assert.Contains(bags, b => b.GetStaysquare() == free);
        Assert.Contains(bags, b => was.Contains(b.GetStaysquare()));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AMatchOnFrozenSquaresBreaksTheIceCountsItsMissionAndKeepsTheFruit()
    {
        Play(5);
        Fill();
        Put(0, 2, ItemType.red); Put(1, 2, ItemType.red);
        Item onIce = Sq(0, 2).GetItem();
        World.Cmd("tap 0 2");
        // Tapping a fruit on a frozen square does not select it.
        Assert.False(Gp.outline_cursor.activeSelf);
        Swap(2, 1, 2, 2);
        // Only the ice under the match broke; the frozen square next to it at (0,3) stays frozen.
        Assert.Equal(SquareType.normal, Sq(0, 2).squareType);
        Assert.Equal(SquareType.frozen, Sq(0, 3).squareType);
        Assert.Same(onIce, Sq(0, 2).GetItem());
        Assert.Equal(1, Got(MissionType.frozen));
        Assert.Contains("text mission_top(Clone)/point: 1/5 [square_frozen]", World.Cmd("show"));
        Full();
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// Finds item views whose Animator has the named bool set.
    /// </summary>
    static List<ItemObject> Animated(string trigger) => Object.FindObjectsOfType<ItemObject>().Where(o => o.Anim != null && o.Anim.GetBool(trigger)).ToList();

    [Fact]
    public void IdleShowsTheHintThenRandomMoves_NoMoveLeftShowsTheBannerAndReshuffles()
    {
        Play(1);
        // Left idle, the three fruits of one available move show the hint. Random moves follow
        // later, and the hint stays on those three.
        Assert.True(Until(() => Animated("hint").Count == 3, 6));
        Assert.True(Until(() => Animated("random").Count > 0, 10));
        Assert.Equal(3, Animated("hint").Count);

        Fill(true);
        List<Item> items = All().Select(q => q.GetItem()).ToList();
        // Confirms that the board from Fill(true) really has no move.
        Assert.Empty(M.FindNextMove(true));
        // Searching for a hint with no move available switches the game to Suffling and shows the
        // no-match banner instead.
        Gp.FindHintItems(false);
        Assert.Empty(Animated("hint"));
        Assert.Equal(GameState.Suffling, Gp.currentState);
        Assert.True(Ui.imgNoMatchMore.activeSelf);
        Assert.Contains("No more matches", World.Cmd("show"));
        // Waits up to 12 seconds for the reshuffle to finish, the banner to close and a move to
        // exist.
        Assert.True(Until(() => Gp.currentState == GameState.Playing && !Ui.imgNoMatchMore.activeSelf && M.FindNextMove(true).Count > 0, 12));
        Player.Run(1);
        // Sorting both lists by hash code compares them as sets, so the same item objects are all
        // still on the board. The next check shows they sit on different squares.
        Assert.Equal(items.OrderBy(i => i.GetHashCode()), All().Select(q => q.GetItem()).OrderBy(i => i.GetHashCode()));
        Assert.NotEqual(items, All().Select(q => q.GetItem()));
        // A reshuffle costs no move.
        Assert.Equal(25, Moves);
        Full();
        Gp.FindRandomItems();
        var picked = (List<Square>)typeof(GamePlay).GetField("randomSquare", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Gp);
        // Groups the picked squares into quadrants with the key row/4·2 + col/4; for example (5,2)
        // gives 1·2 + 0 = 2. Four picks in each group means 16 picks spread evenly over the
        // quadrants.
        Assert.Equal(new[] { 4, 4, 4, 4 }, picked.GroupBy(q => q.Row / 4 * 2 + q.Col / 4).Select(g => g.Count()));
        Assert.Empty(Player.Exceptions);
    }

    static UIManager Ui => UIManager.Instance;
}
