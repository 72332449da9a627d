/*
 * Loads level data by number and checks the values the game depends on: level 1 in detail, then
 * every level from 1 to 732 for positive moves, a board whose cell count is rows times columns,
 * and a score mission plus at least one other.
 */
using Xunit;

public class LevelDataTests
{
    [Fact]
    public void EveryLevelMapGivesMovesBoardAndMissions()
    {
        World.Fresh();
        LevelData.LoadDataFromLocalJSON(1);
        Assert.Equal(25, LevelData.limitMoves);
        Assert.Equal(8, LevelData.maxRow);
        Assert.Equal(8, LevelData.maxCol);
        // The score target is expected to follow the move limit: with 25 moves, (25 / 5 + 1) *
        // 20000 = 6 * 20000 = 120000.
        Assert.Equal((25 / 5 + 1) * 20000, LevelData.GetMission(MissionType.score).amount);
        Assert.Equal(15, LevelData.GetMission(MissionType.red).amount);
        Assert.Equal(2, LevelData.requestMissions.Count);
        Assert.Equal(64, LevelData.LoadMapData.Length);

        for (int level = 1; level <= 732; level++) {
            LevelData.LoadDataFromLocalJSON(level);
            Assert.True(LevelData.limitMoves > 0, "moves of level " + level);
            Assert.True(LevelData.maxRow > 0 && LevelData.LoadMapData.Length == LevelData.maxRow * LevelData.maxCol, "board of level " + level);
            Assert.True(LevelData.GetMission(MissionType.score).amount > 0 && LevelData.requestMissions.Count > 1, "missions of level " + level);
        }
    }
}
