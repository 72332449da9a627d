using Xunit;

public class LevelDataTests
{
    [Fact]
    public void Level1MapGivesMovesBoardAndMissions()
    {
        World.Fresh();
        LevelData.LoadDataFromLocalJSON(1);
        Assert.Equal(25, LevelData.limitMoves);
        Assert.Equal(8, LevelData.maxRow);
        Assert.Equal(8, LevelData.maxCol);
        Assert.Equal((25 / 5 + 1) * 20000, LevelData.GetMission(MissionType.score).amount);
        Assert.Equal(15, LevelData.GetMission(MissionType.red).amount);
        Assert.Equal(2, LevelData.requestMissions.Count);
        Assert.Equal(64, LevelData.LoadMapData.Length);
    }
}
