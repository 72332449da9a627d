// Indexes: spritePuzzle[(int)ItemType]; each item mission is MissionType (int)ItemType + 1.
public enum ItemType
{
	red, orange, yellow, green, blue, violet, crocodile, lava, bag
}

// Values are the tilemap's first cell number and the spriteSquare index.
public enum SquareType
{
	none, normal, frozen
}

public enum MissionType
{
	score, red, orange, yellow, green, blue, violet, crocodile, lava, bag, frozen
}

// Only types with a tier list; none stays last (AchievementsManager loops over all but the last).
public enum AchievementType
{
	red, crocodile, stars, facebook_login, item_spoon, none
}

// Map.GetAutoMoveItem treats the values after cross as stronger.
public enum CombineType
{
	none, match3, match4RL, match4UD, cross, match5, matchfrozn, matchcrocodile, matchlava
}

// The combo Animator's "State"; 0 is no combo.
public enum ComboType
{
	none, Great, Amazing, Incredible, Happytime
}

// Indexes of LevelData.puzzleProbability: mission, blockleftrightdown, blockup.
public enum PuzzlePrb
{
	MISSION, CROSS, MATCH3
}

public enum CumberEventType
{
	event_lava, event_bag
}

// Animator trigger names of an item; idle is the neutral state.
public enum ItemAniType
{
	idle, drop, punch, disappear, hint, random
}

public enum MissionObjType
{
	GameMission, GoalMission, FailMission
}

public enum SelectState
{
	Select, POPUP
}

public enum GameState
{
	WaitConfirm, ShowMission, Playing, ItemMode, ItemEffect, Popup, TestResult, Suffling, BonusPlaying, StageSuccess
}

public enum GameMode
{
	MoveLimit
}

public enum PurchaseResult
{
	None, Proccessing, Complete, Fail, UnknownError, SecurityError
}
