/*
 * Opens and closes the game's popup windows one at a time and carries out what each window's
 * buttons lead to. OnWindowOpen fills the chosen window, blocks input, waits for any current
 * window to finish closing, then plays the open animation and runs after-open steps. OnWindowClose
 * plays the close animation, restores play state and input, then acts on a string argument such as
 * "retry" or "replay". Jewel purchases go through CognitoManager and reopen windows; real-money
 * packs wait for the store and the account sync before crediting.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    public GameObject objWindowLoading;

    public GameObject objWindowFail;

    public GameObject objWindowEnd;

    public GameObject objWindowGoal;

    public GameObject objWindowSuccess;

    public GameObject objWindowItemBuy;

    public GameObject objWindowJewelShop;

    public GameObject objWindowMETestResult;

    public GameObject objWindowToturial;

    /// <summary>
    /// The open window, if any. OnWindowOpen closes it before showing another, and OnWindowClose
    /// clears it.
    /// </summary>
    [HideInInspector]
    public GameObject objWindowCurrent;

    /// <summary>
    /// Receives values from 0 to 100 from MissionManager.AddScore.
    /// </summary>
    public Slider sliderGuage;

    public GameObject imgNoMatchMore;

    public TMPro.TextMeshProUGUI txtLimitAmount;

    public Text txtMapInfo;

    public Text txtStageNumber;

    /// <summary>
    /// Dim overlay behind the success, fail, item-buy and jewel-shop windows; it is hidden at the
    /// start of every close.
    /// </summary>
    public GameObject alpha_window;

    public GameObject alpha_item;

    /// <summary>
    /// Indexed by CognitoManager.GetItemSpriteID for the item-buy window.
    /// </summary>
    public Sprite[] spriteItems;

    private void Awake()
    {
        Instance = this;
    }

    public void GotoStageSelect()
    {
        // Achievements are saved before the scene load leaves this scene.
        Singleton<CognitoManager>.Instance.SaveAchievements();
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneStageSelect);
    }

    public void SetLimitMoveText(int limitAmount)
    {
        // Clamps to zero and writes back, so LimitMoves never goes negative through this method;
        // e.g. -1 is stored and shown as 0.
        if (limitAmount < 0)
        {
            limitAmount = 0;
        }
        GamePlay.Instance.LimitMoves = limitAmount;
        txtLimitAmount.text = limitAmount.ToString();
    }

    public void SetStageNumber(int currentLevel)
    {
        txtStageNumber.text = currentLevel.ToString();
    }

    public void WindowOpen(GameObject obj)
    {
        WindowOpen(obj, string.Empty);
    }

    public void WindowOpen(GameObject obj, string arg)
    {
        StartCoroutine(OnWindowOpen(obj, arg));
    }

    private IEnumerator OnWindowOpen(GameObject obj, string arg)
    {
        // Tutorial entries are filled only during play. Each child's name is shown as its title
        // and, prefixed with "item_", keys its description.
        if (obj.Equals(objWindowToturial) && GamePlay.Instance.currentState == GameState.Playing)
        {
            Transform itemList = obj.transform.FindChild("item_list");
            for (int index = 0; index < itemList.childCount; ++index)
            {
                var itemTf = itemList.GetChild(index);
                var titleText = itemTf.FindChild("name").GetComponent<TMPro.TextMeshProUGUI>();
                titleText.text = itemTf.name;

                var descriptionText = itemTf.FindChild("description").GetComponent<TMPro.TextMeshProUGUI>();
                descriptionText.text = Singleton<CognitoManager>.Instance.GetItemDescription("item_" + itemTf.name);
            }
        }

        if (obj.Equals(objWindowGoal))
        {
            // Clears old clones and hides the window, then builds goal widgets from the current
            // progress.
            GamePlay.Instance.DestoryCloneTag();
            objWindowGoal.SetActive(false);
            MissionManager.Instance.InitMissionObject(obj, MissionObjType.GoalMission);
            GamePlay.Instance.BlockInput(false);
            GamePlay.Instance.FindHintItems(false);
        }
        else if (obj.Equals(objWindowSuccess))
        {
            alpha_window.SetActive(true);
            GamePlay.Instance.PlusHeartCount();

            // Success state is set before saving; the later assignment replaces it with Popup once
            // the window opens.
            GamePlay.Instance.currentState = GameState.StageSuccess;
            GamePlay.Instance.SaveDataStage(true);
            GamePlay.Instance.DestoryCloneTag();
            Text txtScore = obj.transform.FindChild("txt_score").GetComponent<Text>();
            Mission mission = MissionManager.Instance.GetMission(MissionType.score);
            int startValue = 0;
            int endValue = 0;
            if (mission != null)
            {
                endValue = mission.amount;
                // Counts the score text from 0 up to the final score over one second. "N0" adds
                // digit grouping with no decimals, e.g. 12345 shows as "12,345" in an English
                // culture.
                DOTween.To(() => startValue, (int x) => txtScore.text = x.ToString("N0"), endValue, 1f);
            }
            TMPro.TextMeshProUGUI txtStage = obj.transform.FindChild("txt_stage").GetComponent<TMPro.TextMeshProUGUI>();
            txtStage.text = "Stage " + GamePlay.Instance.currentLevel;
            Text txtPercent = obj.transform.FindChild("txt_percent").GetComponent<Text>();
            txtPercent.text = GamePlay.Instance.GetScorePercent() + "%";
            Singleton<CognitoManager>.Instance.StartSynctoCognito();
        }
        else if (obj.Equals(objWindowFail))
        {
            alpha_window.SetActive(true);
            Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 1);
            MissionManager.Instance.InitMissionObject(obj, MissionObjType.FailMission);
            // "exit" means the player quit from the end window: only the end-game button shows,
            // and retry and +5 moves are hidden.
            bool bEnter = "exit".Equals(arg);
            obj.transform.FindChild("fail_bnt_endgame").gameObject.SetActive(bEnter);
            obj.transform.FindChild("fail_bnt_retry").gameObject.SetActive(!bEnter);
            obj.transform.FindChild("fail_bnt_move5").gameObject.SetActive(!bEnter);

            TMPro.TextMeshProUGUI missionInfo = obj.transform.FindChild("txt_stage").GetComponent<TMPro.TextMeshProUGUI>();
            missionInfo.text = "Stage " + GamePlay.Instance.currentLevel;
            // "D3" pads to three digits, so level 7 becomes "stage007".
            string scene = "stage" + GamePlay.Instance.currentLevel.ToString("D3");
            if (bEnter)
            {
                Singleton<RiverServer>.Instance.LogEvent("gameplay", scene, "lose", "endgameinmenu");
            }
            else
            {
                // A normal loss sends the remaining mission counts, as JSON, to both tracking
                // calls.
                Singleton<RiverServer>.Instance.UserTracking(scene, "lose", MissionManager.Instance.GetRemainMissionData());
                Singleton<RiverServer>.Instance.LogEvent("gameplay", scene, "lose", MissionManager.Instance.GetRemainMissionData());
            }
        }
        else if (obj.Equals(objWindowItemBuy))
        {
            // The window is filled from the selected item's key: icon, description, title, current
            // jewels and price.
            string itemKey = GamePlay.Instance.GetSelectItemKey();
            alpha_window.SetActive(true);
            Image imgItems = obj.transform.FindChild("img_Items").GetComponent<Image>();
            imgItems.sprite = spriteItems[Singleton<CognitoManager>.Instance.GetItemSpriteID(itemKey)];

            TMPro.TextMeshProUGUI txtItemDesc = obj.transform.FindChild("txt_description").GetComponent<TMPro.TextMeshProUGUI>();
            txtItemDesc.text = Singleton<CognitoManager>.Instance.GetItemDescription(itemKey);

            txtItemDesc = obj.transform.FindChild("txt_title").GetComponent<TMPro.TextMeshProUGUI>();
            txtItemDesc.text = Singleton<CognitoManager>.Instance.GetItemTitle(itemKey);

            txtItemDesc = obj.transform.FindChild("txt_jewel").GetComponent<TMPro.TextMeshProUGUI>();
            txtItemDesc.text = Singleton<CognitoManager>.Instance.GetJewels().ToString();

            Transform btnTF = obj.transform.FindChild("bnt_buy");
            txtItemDesc = btnTF.FindChild("price").GetComponent<TMPro.TextMeshProUGUI>();
            txtItemDesc.text = Singleton<CognitoManager>.Instance.GetItemPrice(itemKey).ToString();
        }

        // BlockInput
        GamePlay.Instance.BlockInput(true);
        // Any open window is fully closed first. That close clears objWindowCurrent and sets
        // Playing, so the new values are assigned after it finishes.
        if (objWindowCurrent != null)
        {
            yield return StartCoroutine(OnWindowClose(objWindowCurrent, string.Empty));
        }

        // Open
        objWindowCurrent = obj;
        GamePlay.Instance.currentState = GameState.Popup;
        // WindowControl.Open returns a duration to wait before the after-open steps run.
        yield return new WaitForSeconds(WindowControl.Open(obj));

        if (obj.Equals(objWindowGoal))
        {
            // The goal window closes itself as soon as its open animation ends.
            WindowClose(obj);
        }
        else if (obj.Equals(objWindowSuccess))
        {
            // Example: 250 percent gives level 2 for the Animator; below 100 the parameter is not
            // set.
            int level = GamePlay.Instance.GetScorePercent() / 100;
            if (level > 0)
            {
                obj.GetComponent<Animator>().SetInteger("Level", level);
            }
        }
        else if (obj.Equals(objWindowJewelShop))
        {
            alpha_window.SetActive(true);
        }
    }

    public void WindowClose(GameObject obj)
    {
        WindowClose(obj, string.Empty);
    }

    public void WindowClose(GameObject obj, string arg)
    {
        StartCoroutine(OnWindowClose(obj, arg));
    }

    private IEnumerator OnWindowClose(GameObject obj, string arg)
    {
        // The dim overlay is removed before the close animation starts.
        if (alpha_window.activeInHierarchy)
        {
            alpha_window.SetActive(false);
        }

        yield return new WaitForSeconds(WindowControl.Close(obj));

        // After the animation, play resumes with input unblocked. This happens before the
        // follow-up below, which may open another window or start a level.
        GamePlay.Instance.currentState = GameState.Playing;
        obj.SetActive(false);
        GamePlay.Instance.BlockInput(false);
        objWindowCurrent = null;
        if (obj.Equals(objWindowGoal))
        {
            GamePlay.Instance.currentState = GameState.Playing;
            GamePlay.Instance.FindHintItems(false);
        }
        else if (obj.Equals(objWindowSuccess))
        {
            if ("replay".Equals(arg))
            {
                GamePlay.Instance.StartLevel(GamePlay.Instance.currentLevel);
            }
            else if ("toselect".Equals(arg))
            {
                GotoStageSelect();
            }
        }
        else if (obj.Equals(objWindowFail))
        {
            if ("retry".Equals(arg))
            {
                GamePlay.Instance.DestoryCloneTag();
                // Retry with no hearts left sends the player to stage select instead of
                // restarting.
                if (Singleton<CognitoManager>.Instance.GetHearts() == 0)
                {
                    GotoStageSelect();
                }
                else
                {
                    GamePlay.Instance.StartLevel(GamePlay.Instance.currentLevel);
                }
            }
            else if ("exit".Equals(arg))
            {
                GotoStageSelect();
            }
            else if ("add_5_moves".Equals(arg))
            {
                // Bought moves return the player to play; BuyExtra has already added them.
                GamePlay.Instance.currentState = GameState.Playing;
            }
        }
        else if (obj.Equals(objWindowEnd))
        {
            if ("exit".Equals(arg))
            {
                // Quitting from the end window leads into the fail window in its "exit" form.
                WindowOpen(objWindowFail, "exit");
            }
            else
            {
                GamePlay.Instance.currentState = GameState.Playing;
            }
        }
        else if (obj.Equals(objWindowJewelShop))
        {
            // After the jewel shop, the player returns to the fail window if out of moves,
            // otherwise to the item-buy window.
            if (GamePlay.Instance.LimitMoves == 0)
            {
                WindowOpen(objWindowFail);
            }
            else
            {
                WindowOpen(objWindowItemBuy);
            }
        }
    }

    public void BuyExtra(string extraItem)
    {
        int extraPrice = Singleton<CognitoManager>.Instance.GetPriceOfExtra(extraItem);
        int jewels = Singleton<CognitoManager>.Instance.GetJewels();
        // The price is checked before any deduction; only the five-moves key changes jewels and
        // moves.
        if (jewels >= extraPrice)
        {
            // 보유금 차감
            if (extraItem.Equals(CognitoManager.key_extra_5moves))
            {
                jewels -= extraPrice;
                Singleton<CognitoManager>.Instance.SetJewels(jewels);

                int extraValue = Singleton<CognitoManager>.Instance.GetValueOfExtra(extraItem);
                // Example: 0 moves plus an extra value of 5 gives 5, which SetLimitMoveText shows
                // while the counter plays a punch animation.
                GamePlay.Instance.LimitMoves += extraValue;
                SetLimitMoveText(GamePlay.Instance.LimitMoves);
                txtLimitAmount.transform.DOPunchScale(Vector3.one, 2f, 10, 1f);
                WindowClose(objWindowFail, "add_5_moves");
            }
            Singleton<RiverServer>.Instance.UserTracking("extra_shop", CognitoManager.key_extra_5moves, (-extraPrice).ToString());
            Singleton<RiverServer>.Instance.LogEvent("extra_shop", "purchase", extraItem, extraPrice);
        }
        else
        {
            // Without enough jewels the jewel shop opens; closing it reopens the fail or item-buy
            // window.
            WindowOpen(objWindowJewelShop);
            Singleton<RiverServer>.Instance.LogEvent("extra_shop", "fail", extraItem, jewels);
        }
    }

    public void BuyItem()
    {
        string itemKey = GamePlay.Instance.GetSelectItemKey();
        int itemPrice = Singleton<CognitoManager>.Instance.GetItemPrice(itemKey);
        int jewels = Singleton<CognitoManager>.Instance.GetJewels();
        if (jewels >= itemPrice)
        {
            // 보유금 차감
            jewels -= itemPrice;
            Singleton<CognitoManager>.Instance.SetJewels(jewels);

            // 아이템 획득
            int itemCount = Singleton<CognitoManager>.Instance.GetItemCount(itemKey);
            int itemValue = Singleton<CognitoManager>.Instance.GetItemValue(itemKey);
            // Example: holding 2 with an item value of 3 leaves 5.
            Singleton<CognitoManager>.Instance.SetItems(itemKey, itemCount + itemValue);
            GamePlay.Instance.SetInitItems(true);
            WindowClose(objWindowItemBuy);
            Singleton<RiverServer>.Instance.UserTracking("item_shop", itemKey, (-itemPrice).ToString());
            Singleton<RiverServer>.Instance.UserTracking("item_buy", itemKey, itemValue.ToString());
            Singleton<RiverServer>.Instance.LogEvent("item_shop", "purchase", itemKey, itemPrice);
        }
        else
        {
            WindowOpen(objWindowJewelShop);
            Singleton<RiverServer>.Instance.LogEvent("item_shop", "fail", itemKey, jewels);
        }
    }

    public void BuyJewels(GameObject obj)
    {
        // The pack is found by the pressed button object's name; an unknown name does nothing.
        IAPItem virtualpack = Singleton<RiverPurchaseManager>.Instance.GetIAPItem(obj.name);
        if (virtualpack == null)
        {
            return;
        }

        StartCoroutine(WaitForPurchase(virtualpack));
        Singleton<RiverServer>.Instance.LogEvent("jewel_shop", "touched", virtualpack.ProductId, virtualpack.Jewels);
    }

    private IEnumerator WaitForPurchase(IAPItem virtualpack)
    {
        // The loading overlay covers the whole wait and is turned off at the end whatever the
        // result.
        objWindowLoading.SetActive(true);
        yield return StartCoroutine(Singleton<RiverPurchaseManager>.Instance.WaitForMacketPurchse(virtualpack));
        // Jewels are credited only on a completed purchase. The coroutine then polls each frame
        // until the account sync reports done, before reopening a window.
        if (Singleton<RiverPurchaseManager>.Instance.GetState() == PurchaseResult.Complete)
        {
            int jewels = Singleton<CognitoManager>.Instance.GetJewels();
            jewels += virtualpack.Jewels;
            Singleton<CognitoManager>.Instance.SetJewels(jewels);
            Singleton<CognitoManager>.Instance.StartSynctoCognito();
            while (!Singleton<CognitoManager>.Instance.IsSyncDone)
            {
                yield return null;
            }

            // Same follow-up as closing the jewel shop: the fail window when out of moves,
            // otherwise item-buy.
            if (GamePlay.Instance.LimitMoves == 0)
            {
                WindowOpen(objWindowFail);
            }
            else
            {
                WindowOpen(objWindowItemBuy);
            }
            Singleton<RiverServer>.Instance.LogTransaction(virtualpack.ItemId, "jewel_shop/" + SceneManager.GetActiveScene().name, virtualpack.Price, 0.0, 0.0);
        }
        objWindowLoading.SetActive(false);
    }
}
