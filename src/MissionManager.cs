/*
 * Keeps the player's progress for each mission of the current level and drives the widgets, star
 * icons and score gauge from it. InitMission resets progress to zero for the given types and
 * builds the HUD row. InitMissionObject rebuilds the same list as goal or fail widgets. AddScore
 * is where progress changes: score feeds the stars and gauge, and other types go through
 * Mission.SetPoint. IsWin, GetSuccess and GetRemainMissionData compare progress with the targets
 * in LevelData.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionManager
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently created manager.
    /// </summary>
    public static MissionManager Instance;
    /// <summary>
    /// Lookups by type use Find, so if a type appeared twice only its first entry would be read or
    /// updated.
    /// </summary>
    private List<Mission> missionInfo = new List<Mission>();

    public MissionManager()
    {
        Instance = this;
    }

    public void InitMission(GameObject parentObj, List<Mission> missions)
    {
        // Destroys the previous level's widgets before the list is replaced.
        if (missionInfo.Count != 0)
        {
            for (int i = 0; i < missionInfo.Count; i++)
            {
                missionInfo[i].Destroy();
            }
        }
        missionInfo.Clear();
        for (int i = 0; i < missions.Count; i++)
        {
            // Only the type is copied; progress starts at zero whatever the passed mission holds.
            Mission item = new Mission(0, missions[i].missionType);
            missionInfo.Add(item);
        }
        for (int j = 0; j < GamePlay.Instance.MissionStar.Length; j++)
        {
            GamePlay.Instance.MissionStar[j].SetActive(false);
        }
        InsertMissionObject(parentObj, MissionObjType.GameMission);
        // Adding zero to a fresh score entry sets the gauge to 0 and lights no star. Without a
        // score mission, nothing happens.
        AddScore(0, MissionType.score);
    }

    public void InitMissionObject(GameObject parentObj, MissionObjType objType)
    {
        // There is nothing to draw before InitMission has filled the list.
        if (missionInfo == null || missionInfo.Count == 0)
        {
            return;
        }
        InsertMissionObject(parentObj, objType);
    }

    private void InsertMissionObject(GameObject parentObj, MissionObjType objType)
    {
        foreach (Transform transform in parentObj.transform)
        {
            // Instantiate names its copies with a "(Clone)" suffix, so this removes earlier
            // widgets and leaves the prefab's own children. Destroy takes effect at the end of the
            // frame.
            if (transform.name.Contains("(Clone)"))
            {
                Object.Destroy(transform.gameObject);
            }
        }
        // Centers the row with 110-unit spacing. Example: 3 missions give startX = -55, so indices
        // 0, 1, 2 sit at -165, -55 and 55.
        float startX = 110f - 55f * missionInfo.Count;
        for (int i = 0; i < missionInfo.Count; i++)
        {
            // Score entries get no widget but still take a slot index, so a score mission at index
            // 0 leaves the first position empty.
            if (missionInfo[i].missionType != MissionType.score)
            {
                Vector3 position = new Vector3(startX + (i - 1) * 110f, 0f, 0f);
                switch (objType)
                {
                    case MissionObjType.GameMission:
                        missionInfo[i].SetInGameObject(parentObj, position);
                        break;
                    case MissionObjType.GoalMission:
                        missionInfo[i].SetGoalObject(parentObj, position);
                        break;
                    case MissionObjType.FailMission:
                        missionInfo[i].SetFailObject(parentObj, position);
                        break;
                }
            }
        }
    }

    private void DestoryTempObject()
    {
        // Removes every object tagged "tempmission" in the scene.
        GameObject[] tempMissions = GameObject.FindGameObjectsWithTag("tempmission");
        for (int i = 0; i < tempMissions.Length; i++)
        {
            Object.Destroy(tempMissions[i]);
        }
    }

    public void AddScore(int amount, MissionType missionType)
    {
        Mission mission = missionInfo.Find((Mission obj) => obj.missionType == missionType);
        if (mission != null)
        {
            if (missionType == MissionType.score)
            {
                mission.amount += amount;
                Mission levelMission = LevelData.GetMission(missionType);
                if (levelMission != null)
                {
                    // Example: a target of 1000 and a score of 2500 give 250, which lights two
                    // stars; 250 / 3 = 83 then goes to the gauge. The gauge reaches 100 at 300
                    // percent.
                    int percent = 100 * mission.amount / levelMission.amount;
                    EnableStar(percent);
                    percent /= 3;
                    if (percent > 100)
                    {
                        percent = 100;
                    }
                    UIManager.Instance.sliderGuage.value = percent;
                }
            }
            else
            {
                // Each call adds one more than amount, so AddScore(0, type) counts one unit, and
                // AddScore(2, type) takes 5 to 8.
                mission.amount += amount + 1;
                mission.SetPoint(mission.amount);
            }
        }
    }

    private void EnableStar(int percent)
    {
        GameObject star = null;
        // Reaching a higher tier also switches on any lower stars without animation, in case the
        // score jumped past them.
        if (percent >= 300)
        {
            star = GamePlay.Instance.MissionStar[2];
            if (!GamePlay.Instance.MissionStar[1].activeInHierarchy)
            {
                GamePlay.Instance.MissionStar[1].SetActive(true);
            }
            if (!GamePlay.Instance.MissionStar[0].activeInHierarchy)
            {
                GamePlay.Instance.MissionStar[0].SetActive(true);
            }
        }
        else if (percent >= 200)
        {
            star = GamePlay.Instance.MissionStar[1];
            if (!GamePlay.Instance.MissionStar[0].activeInHierarchy)
            {
                GamePlay.Instance.MissionStar[0].SetActive(true);
            }
        }
        else if (percent >= 100)
        {
            star = GamePlay.Instance.MissionStar[0];
        }
        // Only a newly reached star pops from double size back to normal over half a second. Stars
        // that are already active are left alone, so repeated calls do not replay the pop.
        if (star != null && !star.activeInHierarchy)
        {
            star.SetActive(true);
            star.transform.localScale = Vector3.one * 2f;
            star.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce);
        }
    }

    public Mission GetMission(MissionType missionType)
    {
        return missionInfo.Find((Mission obj) => obj.missionType == missionType);
    }

    public bool IsWin()
    {
        // Walks the level's requested missions, which hold the targets, and skips score entirely.
        for (int i = 0; i < LevelData.requestMissions.Count; i++)
        {
            Mission mission = LevelData.requestMissions[i];
            if (mission.missionType != MissionType.score)
            {
                // For lava, the level's own remaining count must be zero or less.
                if (mission.missionType == MissionType.lava && mission.amount > 0)
                {
                    return false;
                }
                Mission playerMission = GetMission(mission.missionType);
                // Assumes every requested non-score type has an entry here, since playerMission is
                // used unchecked.
                if (playerMission.amount < mission.amount)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool GetSuccess(MissionType missionType)
    {
        // Returns false when either the player list or the level lacks this type.
        Mission mission = GetMission(missionType);
        Mission levelMission = LevelData.GetMission(missionType);
        // Reaching the target counts, as in IsWin and SetPoint.
        return mission != null && levelMission != null && levelMission.amount <= mission.amount;
    }

    public int GetMissionCount()
    {
        return missionInfo.Count;
    }

    public string GetRemainMissionData()
    {
        SimpleJSON.JSONClass jsonclass = new SimpleJSON.JSONClass();
        // Moves left come first, then one key per mission type, named by the enum.
        jsonclass.Add("moves", GamePlay.Instance.LimitMoves.ToString());
        int count = missionInfo.Count;
        Mission mission = null;
        for (int i = 0; i < count; i++)
        {
            mission = missionInfo[i];
            // Remaining is the target minus progress without clamping, so surpassed goals report
            // negative values. Score entries are included too.
            jsonclass.Add(mission.missionType.ToString(), (LevelData.GetMission(mission.missionType).amount - mission.amount).ToString());
        }
        return jsonclass.ToString();
    }
}
