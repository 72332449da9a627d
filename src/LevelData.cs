/*
 * Loads one level's JSON map from Resources into static fields that the rest of the game reads:
 * move limit, piece probabilities, board size, missions, blocked item kinds, and flat tile and
 * item arrays. LoadDataFromLocalJSON is the entry point. It picks which map file to load, resets
 * every field through InitValue before parsing, then lowers the move limit for levels past the
 * rotation range and sets the score mission target from the moves that remain. Each load replaces
 * the previous level's data.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SimpleJSON;

public class LevelData {
    public static List<Mission> requestMissions = new List<Mission>();
    public static List<CumberEventType> cumberEvent = new List<CumberEventType>();

    //===================设置关卡时===================
    public static GameMode mode = GameMode.MoveLimit;
    public static int limitMoves = 20;
    /// <summary>
    /// Sized to the number of PuzzlePrb values, but only indices 0 to 2 are filled from JSON; any
    /// other slot stays 0 after a reset.
    /// </summary>
    public static int[] puzzleProbability = new int[Enum.GetValues(typeof(PuzzlePrb)).Length];
    //屏蔽的物体Item.cs---ItemType
    public static List<ItemType> limitLimitKind = new List<ItemType>();

    public static LevelData Instance;

    /// <summary>
    /// Calls Destroy on every mission before clearing the list. The map arrays are set to null here
    /// and reallocated during parsing.
    /// </summary>
    static void InitValue() {
        limitLimitKind.Clear();
        for (int i = 0; i < requestMissions.Count; i++) {
            requestMissions [i].Destroy ();
        }
        requestMissions.Clear ();
        for (int i = 0; i < puzzleProbability.Length; i++) {
            puzzleProbability [i] = 0;
        }
        cumberEvent.Clear ();
        LoadMapData = null;
        LoadItemData = null;
    }

    public static void LoadDataFromLocalJSON(int currentLevel)
    {
        ProcessGameDataFromStringJSON(LoadLocaldata(currentLevel));
        
        // The score target uses integer division, so 18 remaining moves gives (18/5+1)*20000 =
        // (3+1)*20000 = 80000.
        limitMoves = limitMoves - AdjectLimitMoves(currentLevel);
        Mission mission = GetMission(MissionType.score);
        if (mission != null)
        {
            mission.amount = (limitMoves / 5 + 1) * 20000;
        }
    }

    //从本地读取关卡信息
    public static string LoadLocaldata(int currentLevel)
    {
        int loadLevel = AdjectLoadLevel(currentLevel);
        TextAsset textAsset = Resources.Load("Maps/"+ loadLevel + "_") as TextAsset; //加载本地JSON文件
        string srtMap = textAsset.text;
        return srtMap;
    }

    /// <summary>
    /// Levels up to LotationMaxStage load their own file. Later levels cycle through a block of
    /// maps. With a max of 100, a start of 80 and a count of 20, level 105 loads 80 + 5%20 = 85.
    /// </summary>
    static int AdjectLoadLevel(int currentLevel)
    {
        int loadLevel = currentLevel;
        if (currentLevel > CognitoManager.LotationMaxStage)
        {
            loadLevel = CognitoManager.LotationStartStage + (currentLevel - CognitoManager.LotationMaxStage)%CognitoManager.LotationStageCount;
        }
        return loadLevel;
    }

    /// <summary>
    /// Unlike AdjectLoadLevel, no modulo is applied here. With the same example values, level 105
    /// gives (80+5)/20+1 = 5 moves removed. Levels inside the range lose none.
    /// </summary>
    static int AdjectLimitMoves(int currentLevel)
    {
        int loadLevel = currentLevel;
        if (currentLevel > CognitoManager.LotationMaxStage)
        {
            loadLevel = CognitoManager.LotationStartStage + (currentLevel - CognitoManager.LotationMaxStage);
            return loadLevel / CognitoManager.LotationStageCount + 1;
        }
        return 0;
    }
    
    static void ProcessGameDataFromStringJSON(string mapText) {
        InitValue ();
        // Only the first entry of the "levels" array is read.
        JSONNode gamedataJson = JSON.Parse (mapText) ["levels"] [0];
        //读取步数 probability
        limitMoves = gamedataJson ["moveslimit"].AsInt;
        puzzleProbability [0] = gamedataJson ["probability"] ["mission"].AsInt;
        puzzleProbability [1] = gamedataJson ["probability"] ["blockleftrightdown"].AsInt;
        puzzleProbability [2] = gamedataJson ["probability"] ["blockup"].AsInt;
        //读取地图大小
        maxRow = gamedataJson ["mapsize"] ["row"].AsInt;
        maxCol = gamedataJson ["mapsize"] ["col"].AsInt;
        //读取任务
        int amount = 0;
        int missionKindCount = Enum.GetNames (typeof (MissionType)).Length;
        for (int i = 0; i < missionKindCount; i++) {
            // Keys are the MissionType names. A missing key reads as 0, so that mission is
            // skipped. For lava and bag, a cumber event is registered and the mission is added
            // with amount 0.
            amount = gamedataJson ["mission"] [(MissionType)i + ""].AsInt;
            if (amount != 0) {
                MissionType missionType = (MissionType)i;
                if (missionType == MissionType.lava) {
                    if (!cumberEvent.Contains (CumberEventType.event_lava)) {
                        cumberEvent.Add (CumberEventType.event_lava);
                        if (amount == 0) {
                            continue;
                        }
                        amount = 0;
                        RiverLogger.Log ("MissionType.lava,amount = " + amount);
                    }
                }else if (missionType == MissionType.bag) {
                    if (!cumberEvent.Contains (CumberEventType.event_bag)) {
                        cumberEvent.Add(CumberEventType.event_bag);
                        if (amount == 0) {
                            continue;
                        }
                        amount = 0;
                    }
                }
                requestMissions.Add (new Mission (amount, missionType));
            }
        }
        //读取元素限制
        string missionKind = string.Empty;
        List<string> limitKindName = new List<string> ();
        JSONArray limitKindArray = gamedataJson ["limitblock"].AsArray;
        for (int i = 0; i < limitKindArray.Count; i++) {
            limitKindName.Add ((string)limitKindArray [i]);
        }
        missionKindCount = Enum.GetNames (typeof (ItemType)).Length;
        // Casting i to ItemType assumes the enum values run from 0 upward. Names in limitblock
        // that match no ItemType are ignored.
        for (int i = 0; i < missionKindCount; i++) {
            missionKind = ((ItemType)i).ToString ();
            if (limitKindName.Contains (missionKind)) {
                limitLimitKind.Add ((ItemType)i);
            }
        }
        //读取地图
        JSONArray mapJsonArray = gamedataJson ["tilemap"].AsArray;
        // Both arrays are flat row-major with the bottom row first, because JSON row i maps to row
        // maxRow-1-i. On an 8x8 board, JSON row 0, column 2 lands at 7*8+2 = 58.
        LoadMapData = new int[maxCol*maxRow];
        LoadItemData = new int[maxCol*maxRow];
        for (int i = 0; i < maxCol*maxRow; i++) {
            // An item slot stays -1 when the tile has no second element.
            LoadItemData [i] = -1;
        }
        int index = 0;
        for (int i = 0; i < maxRow; i++) {
            for (int j = 0; j < maxCol; j++) {
                index = (maxRow - i - 1) * maxCol + j;
                LoadMapData [index] = mapJsonArray [i] [j] [0].AsInt;
                if (mapJsonArray [i] [j] [1] != null) {
                    LoadItemData [index] = mapJsonArray [i] [j] [1].AsInt;
                }
            }
        }
    }
    
    public static int[] LoadMapData;
    public static int[] LoadItemData;

    //关卡允许的最大行
    public static int maxCol = 8;
    public static int maxRow = 8;

    /// <summary>
    /// Returns the first mission of that type, or null when the level has none.
    /// </summary>
    public static Mission GetMission(MissionType type) {
        return requestMissions.Find (obj => {
            return obj.missionType == type;
        });
    }
}
