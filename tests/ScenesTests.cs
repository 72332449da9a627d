/*
 * Boots the game and drives it with typed commands, then asserts on the text dump from the show
 * command, the current scene name, positions of scene objects, the playing music and the list of
 * logged exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Each scene opened from scene 0 through the game's own path (title, stage map, game), checked by its first screen.
public class ScenesTests
{
    [Fact]
    public void TitleShowsVersionAndPlay()
    {
        World.Boot();
        string show = World.Cmd("show");
        Assert.Contains("text Canvas/txtVersion: 1.0.0", show);
        Assert.Contains("buttons: objPlayBnt, bntGuest", show);
        Assert.DoesNotContain("Loading...", show);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void StageMapShowsLevel1OpenAndTheCursor()
    {
        World.Boot();
        World.Cmd("click objPlayBnt");
        World.Cmd("click play_bnt_x");
        Assert.Equal("StageSelect", World.Scene);
        string show = World.Cmd("show");
        Assert.Contains("text level001/txtLevel: 1", show);
        // The last entry on the "buttons:" line must be the first level's button; TrimEnd drops a
        // trailing carriage return so EndsWith still matches.
        Assert.EndsWith(", level001/btn", show.Split('\n').First(l => l.StartsWith("buttons:")).TrimEnd());
        Assert.Equal(GameObject.Find("level001").transform.position, GameObject.Find("cursor").transform.position);
        Assert.True(World.Playing("bgm_stageselect"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void GameShowsLevel1MovesMissionsAndAFullBoard()
    {
        World.Boot();
        World.Cmd("click objPlayBnt");
        World.Cmd("click play_bnt_play");
        // Three seconds of waiting let the loading screen finish before the Game scene is checked.
        World.Cmd("wait 3");
        Assert.Equal("Game", World.Scene);
        string show = World.Cmd("show");
        Assert.Contains("text Canvas/txtLimitAmount: 25", show);
        Assert.Contains("text Canvas/txtStageNumber: 1", show);
        Assert.Contains("point: 0/15 [red]", show);
        // Everything after "board:" (6 characters plus 1 separator) is the board, one row per line
        // with carriage returns trimmed; each of the 8 rows must be exactly 8 letters from the
        // given set.
        string[] board = show.Substring(show.IndexOf("board:") + 7).Trim().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        Assert.Equal(8, board.Length);
        Assert.All(board, row => Assert.Matches("^[roygbv]{8}$", row));
        Assert.Empty(Player.Exceptions);
    }
}
