/*
 * Tracks one mission goal's progress and builds its UI widgets: a live HUD entry, a goal-screen
 * entry showing the target, and a fail-screen entry showing what is left. Progress is kept in
 * amount, and targets are read from LevelData.GetMission for the same type, so each widget
 * compares the two. SetInGameObject must run before SetPoint can reach success, because SetSuccess
 * uses mObject and mCheckBox, and only SetInGameObject assigns them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Mission
{
    /// <summary>
    /// Root of the HUD widget that SetInGameObject instantiates; the goal and fail widgets are not
    /// kept.
    /// </summary>
    public GameObject mObject;
    public MissionType missionType { get; set; }
    public Image mSprite;
    public GameObject mCheckBox;
    /// <summary>
    /// Text showing progress. SetSuccess swaps it to the widget's "point_check" child, so later
    /// SetPoint calls write there.
    /// </summary>
    public Text mAmount;
    /// <summary>
    /// Player progress toward the target; for the score type it holds the accumulated score.
    /// </summary>
    public int amount;

    public Mission(int pAmount, MissionType missionType)
    {
        amount = pAmount;
        this.missionType = missionType;
    }

    public void SetInGameObject(GameObject parentObj, Vector3 vector)
    {
        mObject = (GameObject)Object.Instantiate(Resources.Load("Prefabs/window/mission_top"));
        mObject.transform.SetParent(parentObj.transform);
        mObject.transform.localScale = Vector3.one;
        mObject.transform.localPosition = vector;
        mCheckBox = mObject.transform.FindChild("top_check").gameObject;
        // Starts at triple size so the DOScale to one in SetSuccess plays as a shrink into place.
        mCheckBox.transform.localScale = Vector3.one * 3f;
        mCheckBox.SetActive(false);
        mSprite = mObject.transform.FindChild("item").gameObject.GetComponent<Image>();
        SetSpriteID(mSprite);
        mAmount = mObject.transform.FindChild("point").GetComponent<Text>();
        // Writes the starting text, e.g. "0/15" for a target of 15. Score missions keep the
        // prefab's text because SetPoint returns early for them.
        SetPoint(0);
    }

    public void SetGoalObject(GameObject parentObj, Vector3 vector)
    {
        GameObject gameObject = (GameObject)Object.Instantiate(Resources.Load("Prefabs/window/mission_goal"));
        gameObject.transform.SetParent(parentObj.transform);
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = vector;
        Image spriteObj = gameObject.transform.FindChild("item").gameObject.GetComponent<Image>();
        SetSpriteID(spriteObj);
        Text pointText = gameObject.transform.FindChild("point").GetComponent<Text>();
        // Only the target is shown here, not progress.
        int amount = LevelData.GetMission(missionType).amount;
        pointText.text = amount.ToString();
    }

    public void SetFailObject(GameObject parentObj, Vector3 vector)
    {
        GameObject gameObject = (GameObject)Object.Instantiate(Resources.Load("Prefabs/window/mission_fail"));
        gameObject.transform.SetParent(parentObj.transform);
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = vector;
        Image spriteObj = gameObject.transform.FindChild("item").gameObject.GetComponent<Image>();
        SetSpriteID(spriteObj);
        Text pointText = gameObject.transform.FindChild("point").GetComponent<Text>();
        int remaining = 0;
        switch (missionType)
        {
            // Lava shows the level's own amount rather than the target minus progress.
            case MissionType.lava:
                remaining = LevelData.GetMission(missionType).amount;
                break;
            default:
                // Example: a target of 20 with progress 14 leaves 6, so the X mark shows. Progress
                // of 25 gives -5, which is clamped to 0 below, so the check shows.
                remaining = LevelData.GetMission(missionType).amount - this.amount;
                break;
        }
        if (remaining <= 0)
        {
            remaining = 0;
        }
        pointText.text = remaining.ToString();
        gameObject.transform.FindChild("top_check").gameObject.SetActive(remaining == 0);
        gameObject.transform.FindChild("top_check_x").gameObject.SetActive(remaining != 0);
    }

    private void SetSpriteID(Image spriteObj)
    {
        // For types without a fixed slot, the sprite index is the enum value minus one, e.g. value
        // 4 uses spritePuzzle[3].
        int spriteIndex = (int)missionType - 1;
        switch (missionType)
        {
            case MissionType.crocodile:
                spriteObj.sprite = GamePlay.Instance.spritePuzzle[6];
                break;
            case MissionType.frozen:
                spriteObj.sprite = GamePlay.Instance.spriteSquare[2];
                break;
            case MissionType.lava:
                spriteObj.sprite = GamePlay.Instance.spritePuzzle[9];
                break;
            default:
                spriteObj.sprite = GamePlay.Instance.spritePuzzle[spriteIndex];
                break;
        }
        // Resizes the Image to the chosen sprite's pixel size.
        spriteObj.SetNativeSize();
    }

    public void SetPoint(int point)
    {
        if (missionType == MissionType.score)
        {
            return;
        }
        // This local target shadows the field; this.amount is the progress.
        int amount = LevelData.GetMission(missionType).amount;
        this.amount = point;
        // For lava, success comes when the level's remaining count drops to zero or below. The
        // text shows that count instead of a ratio.
        if (missionType == MissionType.lava)
        {
            if (amount <= 0)
            {
                SetSuccess();
            }
            mAmount.text = amount.ToString();
        }
        else
        {
            // Reaching the target exactly counts, e.g. 15 of 15 triggers success.
            if (this.amount >= amount)
            {
                SetSuccess();
            }
            if (mAmount != null)
            {
                mAmount.text = this.amount + "/" + amount;
            }
        }
    }

    private void SetSuccess()
    {
        // The sound plays only on the first success, while the check is still hidden; later calls
        // repeat the rest without it.
        if (!mCheckBox.activeInHierarchy)
        {
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 0);
        }
        mCheckBox.SetActive(true);
        mCheckBox.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.OutBounce);
        mAmount.gameObject.SetActive(false);
        mAmount = mObject.transform.FindChild("point_check").GetComponent<Text>();
        mAmount.gameObject.SetActive(true);
    }

    public void SetCheckBox(bool bSucess)
    {
        if (null != mCheckBox)
        {
            mCheckBox.SetActive(bSucess);
        }
    }

    /// <summary>
    /// Destroying mSprite and mAmount removes those components, and destroying mObject removes the
    /// whole HUD widget hierarchy.
    /// </summary>
    public void Destroy()
    {
        if (mSprite != null)
        {
            Object.Destroy(mSprite);
        }

        if (mCheckBox != null)
        {
            Object.Destroy(mCheckBox);
        }

        if (mAmount != null)
        {
            Object.Destroy(mAmount);
        }

        if (mObject != null)
        {
            Object.Destroy(mObject);
        }
    }
}
