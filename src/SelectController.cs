/*
 * Drives the stage-select map screen. Init builds the scrolling map by instantiating stage blocks,
 * labelling each level node with its number, stars and open state, and wiring each node's button
 * to OnMenuClicked. It then places the cursor on the current level, and ShowWindowManager either
 * animates to the next level or picks a popup. Popups open and close through coroutines that track
 * one current window in objCurrentWindow and switch selectState between POPUP and Select; some
 * close arguments trigger scene loads. Heart, jewel and starter-pack purchases update
 * CognitoManager and refresh the jewel text, and the achievements window is filled from
 * AchievementsManager and animates claimed jewels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using SimpleJSON;
using TMPro;
using DG;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
// [Stage select screen controller]
public class SelectController : MonoBehaviour
{
    //These members are visible through Inspector -----------------

    // Map camera object
    public MapCamera mapCamera;
    // Select screen's state.
    public SelectState selectState;
    // UI window objects.
    public GameObject objWindowPlay; // Showed when start play.
    public GameObject objWindowEnd; // Showed when a player clicked exit button.
    public GameObject objWindowChargeHeart; // Showed when heart is clicked or a player chance to charge heart.
    public GameObject objWindowJewelShop; // Showed when jewel shop button clicked on objWindwChargeHeart or a player chance to buy many jewels.
    public GameObject objWindowLoading;
    public GameObject objPurchsePutton;
    public GameObject objWindowMoregames;
    public GameObject objWindowInvite;
    public GameObject objWindowRateus;
    public GameObject objWindowStarterPack;
    public GameObject objWindowAchievements;
    public GameObject objAchievementsNoti;
    public GameObject alpha_window;
    /// <summary>
    /// Holds at most one open popup. OnWindowOpen closes any existing one first, OnWindowClose sets
    /// this back to null, and Escape in Update closes it or, when it is null, leaves for the title
    /// scene.
    /// </summary>
    private GameObject objCurrentWindow;
    public GameObject bntStarterPack;

    // Objects for Stages
    public float GapfoStages;
    public GameObject myPicture;
    /// <summary>
    /// Static, so it survives reloads of this scene. It selects which child of the more-games
    /// window's "links" container is shown, and it advances by one each time that window opens,
    /// wrapping at the child count.
    /// </summary>
    private static int countMoreGame = 0;
    /// <summary>
    /// Static cycle counter for the popup shown on entry when there is no stage move.
    /// ShowWindowManager adds one modulo 9, so only the values 0, 3 and 6 pick a popup and the
    /// other values show none.
    /// </summary>
    private static int countPopup = 0;

    /// <summary>
    /// Static flag that keeps the rate-us window to one showing while the static value lives. It is
    /// shown the first time the cursor advances onto level 5 or higher.
    /// </summary>
    private static bool bRateus = false;

    // Alpha sprite
    public GameObject sprite_alpha;
    // Parent Transform for all of Stages
    public Transform objParentStages;
    // Hearts Text objects.
    public Text heartTimeObj;
    public Text heartCountObj;
    private float heartProcTime = 0f;
    // Jewel Text Object.
    public Text txtJewels;
    /// <summary>
    /// Target position for the jewel icons that fly across the screen in ClaimAchievements.
    /// </summary>
    public GameObject imgJewel;

    // Star
    public GameObject[] play_stars;

    // Heart icon
    public GameObject heartIcon;

    // Level cursor prefab that showed position's current level on map.
    public GameObject objCursorPoint;
    public float animationSpeed = 1.0f;
    /// <summary>
    /// Level node transforms in map order, filled by SetLevelObject. Index currentLevel-1 gives the
    /// node for a level, so level 1 is element 0.
    /// </summary>
    private List<Transform> objLevelPoint = new List<Transform>();

    // Select screen's current level.
    private int currentLevel;

    //Stage list
    public GameObject[] objStages;
    public GameObject objComingSoon;
    public Sprite[] mission_sprite;
    public GameObject objJewel;

    //Start script.
    void Start()
    {
        // SetInitHearts becomes the timer callback, so the heart count and countdown text refresh
        // when TimeManager reports them. Its -2 defaults also let it be called with no arguments.
        Singleton<TimeManager>.Instance.OnTimerCallBack = SetInitHearts;

        // The flag is cleared before the load starts, so the Cognito load runs once per arrival
        // from the title screen.
        if (Singleton<CognitoManager>.Instance.IsTitleToSelect) {
            Singleton<CognitoManager>.Instance.IsTitleToSelect = false;
            Singleton<CognitoManager>.Instance.SynctoCognitoLoad(true);
        }

        Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Title, 0);
        // Init must come first, because ShowWindowManager reads currentLevel and MoveNextStage
        // indexes objLevelPoint, and both are set up in Init.
        Init();
        ShowWindowManager();
    }

    // Init screen before start.
    private void Init()
    {
        // This must run before SetStageSelect below, since SetStageSelect indexes objLevelPoint,
        // which is filled here.
        SetLevelObject();

        // Log and tracking
        Singleton<RiverServer>.Instance.LogScreen("stageselect");
        // The life timer is set before SetInitHearts reads GetLifeTimer for the countdown text.
        Singleton<TimeManager>.Instance.SetLifeTimer();
        SetInitHearts();
        // Set initial data
        SetJewelInit();
        SetAchievementsInit();

        // Get current level
        if (Singleton<CognitoManager>.Instance.bStageMove)
            currentLevel = Singleton<CognitoManager>.Instance.GetStartStage();
        else
            currentLevel = Singleton<CognitoManager>.Instance.GetInitStartStage();

        // A stored stage of 0 is treated as level 1, which keeps the index currentLevel-1 in
        // SetStageSelect at zero or above.
        if (currentLevel == 0)
            currentLevel = 1;
        SetStageSelect();
        // The starter pack button is shown only while the pack has not been bought;
        // WaitForItemPurchase hides it after a purchase.
        bntStarterPack.SetActive(!Singleton<CognitoManager>.Instance.GetIsStartPackPurchased());
    }

    private void ShowWindowManager() {
        // A heart count of -1 skips the banner and interstitial ads here. GoToTitleScene uses the
        // same test before hiding the banner.
        if (Singleton<CognitoManager>.Instance.GetHearts() != -1) {
            Singleton<GoogleAdmob>.Instance.Show();
            Singleton<GoogleAdmob>.Instance.ShowInterstitial();
        }

        // A pending stage move is consumed here: the flag is cleared and the cursor steps to the
        // next level instead of running the popup cycle, and countPopup is left unchanged.
        if (Singleton<CognitoManager>.Instance.bStageMove) {
            Singleton<CognitoManager>.Instance.bStageMove = false;
            MoveNextStage();
        } else {
            // Level 1 always opens the play window. For other levels, zero hearts opens the heart
            // window, and otherwise countPopup chooses.
            if (currentLevel == 1)
                WindowOpen(objWindowPlay);
            else {
                bool isStarterPackPurchased = Singleton<CognitoManager>.Instance.GetIsStartPackPurchased();
                if (Singleton<CognitoManager>.Instance.GetHearts() == 0)
                    WindowOpen(objWindowChargeHeart);
                else if (countPopup == 0)
                    if (isStarterPackPurchased) {
                        WindowOpen(objWindowInvite);
                        countPopup = 3;
                    } 
                    else
                        WindowOpen(objWindowStarterPack);
                else if (countPopup == 3)
                    WindowOpen(objWindowInvite);
                else if (countPopup == 6)
                    WindowOpen(objWindowMoregames);
            }    
            // The counter advances on every entry without a stage move, even when the play or
            // heart window was shown, and wraps to 0 after 8.
            countPopup += 1;
            countPopup %= 9;
        }
    }

    ////////////////////////////////////////////////////////////////////////////////////////
    /////Set random objects of stages.
	private void SetLevelObject() {
        // Each stage prefab holds 12 levels, so 732 levels give 732/12 = 61 stage blocks.
        int levelCount = CognitoManager.LevelsPerStage;
        int LevelNumber = CognitoManager.MaxStage; // 61 stages

        // Integer division, so only whole blocks of LevelsPerStage levels are built.
        int stageCount = LevelNumber/levelCount;

        GameObject item = null;
        for (int i = 0; i < stageCount; i++)
        {
            // Stage prefabs are reused in rotation; with 3 prefabs, block i = 3 uses prefab 0.
            // Each block sits GapfoStages higher than the previous one, and the first sits one gap
            // up.
            item = Instantiate(objStages[i%objStages.Length]) as GameObject;
            item.transform.SetParent(objParentStages);
            item.transform.position += new Vector3(0, GapfoStages * (i+1), 0);
        }
        // The coming-soon block sits one gap above the last stage block.
        item = Instantiate(objComingSoon) as GameObject;
        item.transform.SetParent(objParentStages);
        item.transform.position += new Vector3(0, GapfoStages*(stageCount+1), 0);

        // The count now includes the coming-soon block so that it lies inside the camera bounds.
        stageCount+=1;

        Bounds mapBounds;
        mapBounds = new Bounds();
        // Worked example with 61 stage blocks: stageCount is 62, center y = 62.75*G/2 = 31.375G
        // and extent y = 62.25*G/2 = 31.125G. The camera range is therefore y 0.25G to 62.5G and x
        // -4 to 4, which covers the coming-soon block at 62G.
        mapBounds.center = new Vector3(0,(stageCount+0.75f)*GapfoStages*.5f,0);
        mapBounds.extents = new Vector3(4, (stageCount+0.25f)*GapfoStages*.5f,0);

        // Set map camera's bounds
        mapCamera.SetBounds(mapBounds);

        GameObject star1_on, star2_on, star3_on;

        // The list is cleared so that a rebuild does not append duplicate nodes.
        objLevelPoint.Clear();

        int childs = objParentStages.childCount;
        int count  = 0;
        for (int i = 0; i < childs; i++)
        {
            Transform stage = objParentStages.GetChild(i);
            // Children without "stage" in their name are skipped and do not advance count.
            // Matching blocks are renamed stage001, stage002 and so on, in child order.
            if(!stage.name.Contains("stage"))
                continue;
            count++;
            stage.name = "stage"+count.ToString("D3");
            for(int j = 0; j < stage.childCount; j++) {
                Transform child = stage.GetChild(j);
                if(child.name.Equals("levels")){
                    for(int k = 0; k < child.childCount; k++){
                        Transform level = child.GetChild(k);
                        TextMeshPro txt = level.GetComponentInChildren<TextMeshPro>();
                        // The level number comes from the 1-based block count and the child index.
                        // With 12 levels per block, block 2 child 0 is (2-1)*12+1+0 = 13.
                        int stageLevel = (count-1)*levelCount+1+k;
                        txt.text = stageLevel.ToString();
                        // The "levelNNN" name is what OnMenuClicked parses back into a level
                        // number, so the format must stay "level" followed by digits.
                        level.name = "level"+stageLevel.ToString("D3");
                        // Stage info is indexed from 0, hence stageLevel-1.
                        CognitoManager.StageData data = Singleton<CognitoManager>.Instance.GetStageInfo(stageLevel-1);

                        star1_on = level.FindChild("star").FindChild("star1").FindChild("active").gameObject;
                        star2_on = level.FindChild("star").FindChild("star2").FindChild("active").gameObject;
                        star3_on = level.FindChild("star").FindChild("star3").FindChild("active").gameObject;

                        star1_on.SetActive(data.star >= 1);
                        star2_on.SetActive(data.star >= 2);
                        star3_on.SetActive(data.star >= 3);

                        // The button is active only for opened levels, so locked levels cannot be
                        // clicked.
                        level.FindChild("btn").gameObject.SetActive(data.isOpened);

                        GUIButton button = level.FindChild("btn").GetComponent<GUIButton>();
                        // The listener passes the level node (the button's parent), whose name is
                        // the "levelNNN" that OnMenuClicked dispatches on.
                        button.events.AddListener(() => OnMenuClicked(button.transform.parent.gameObject));
                        objLevelPoint.Add( level );
                    }
                }
            }
        }
	}

    ////////////////////////////////////////////////////////////////////////////////////////
    /////Called when menu button clicked.
    public void OnMenuClicked(GameObject clickedObj)
    {
        // Routing depends only on the clicked object's name, so renaming a button or a level node
        // changes which branch runs.
        string itemName = clickedObj.name;
        if ("gocurrent".Equals(itemName))
        {
            SetStageSelect();
        }
        else if ("exit_bnt_exit".Equals(itemName))
        {
            WindowClose(objWindowEnd, "exit");
        }
        else if(itemName.Contains("level"))
        {
            // Level clicks are ignored while a popup is open; this early return also skips the
            // click sound below.
            if (selectState == SelectState.POPUP)
                return;
            if (Singleton<CognitoManager>.Instance.GetHearts() == 0)
            {
                WindowOpen(objWindowChargeHeart);
            }
            else
            {
                // "level" is stripped and the remaining digits are parsed, so "level013" becomes
                // 13. The value is a 1-based level and is stored as the start stage, which the
                // play window then reads.
                int pressedLevel = int.Parse(itemName.Replace("level", string.Empty).Trim());
                RiverLogger.Log("Selected level = " + pressedLevel);
                Singleton<CognitoManager>.Instance.SetStartStage(pressedLevel);
                WindowOpen(objWindowPlay);
            }
        } 
        else if ("heart_bnt_plus".Equals(itemName))
        {
            if (selectState == SelectState.POPUP)
                return;
            WindowOpen(objWindowChargeHeart);
        }
        else if ("heart_bnt_x".Equals(itemName))
        {
            WindowClose(objWindowChargeHeart);
        }
        else if ("heart_bnt_get".Equals(itemName)) { }
        else if("play_bnt_play".Equals(itemName))
        {
            WindowClose(objWindowPlay, "toplay");
        }
        else if("play_bnt_x".Equals(itemName))
        {
            WindowClose(objWindowPlay);
        }

        // Plays for every click that reaches this line, including unmatched names, but not for the
        // early returns above.
        Singleton<SoundEffect>.Instance.PlaySoundRandom(SoundEffect.Button);
    }

    private void SetAchievementsInit() {
        objAchievementsNoti.SetActive(Singleton<AchievementsManager>.Instance.IsExistClaimAchievement());
    }

    private void SetJewelInit()
    {
        int jewels = Singleton<CognitoManager>.Instance.GetJewels();
        txtJewels.text = jewels.ToString();
    }

    ////////////////////////////////////////////////////////////////////////////////////////
    /////Set heart icon's information.
    private void SetInitHearts(int lifeCount = -2, float lifeTimer = -2f)
    {
        // -2 means "not supplied", so the value is read from CognitoManager or TimeManager; other
        // values, such as those from the timer callback, are shown as given.
        if(lifeCount == -2)
            lifeCount = Singleton<CognitoManager>.Instance.GetHearts();
        heartCountObj.text = lifeCount.ToString();

        if(lifeTimer == -2f)
            lifeTimer = Singleton<TimeManager>.Instance.GetLifeTimer();
        // Seconds are formatted as mm:ss after truncation to int, so 125.9 becomes 125 and shows
        // as "02:05".
        heartTimeObj.text = ((int)lifeTimer/60).ToString("D2")+":"+((int)lifeTimer%60).ToString("D2");
    }

    ////////////////////////////////////////////////////////////////////////////////////////
    /////Do UI relative gestures.
    void Update()
    {
        // Escape is handled in priority order: an open settings menu first, then leaving for the
        // title scene when no popup is open, otherwise closing the current popup.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("KeyCode.Escape::IsOpen = " + SettingManager.Instance.IsOpen);
            if (SettingManager.Instance.IsOpen)
                SettingManager.Instance.ToggleMenu();
            else if (objCurrentWindow == null)
                GoToTitleScene();
            else
                WindowClose(objCurrentWindow);
        }
    }

    private void GoToTitleScene() {
        if (Singleton<CognitoManager>.Instance.GetHearts() != -1) {
            Singleton<GoogleAdmob>.Instance.Hide();
        }
        // Sound is stopped before the loading screen takes over.
        Singleton<SoundEffect>.Instance.Stop();
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneTitle);
    }

    /**
     * Jewel Shop function
     **/
    public void BuyHearts(GameObject obj){
        StartCoroutine(WaitForPurchaseHearts(obj.name));
    }

    /**
     * Buy hearts with jewels.
     **/
    private IEnumerator WaitForPurchaseHearts(string name) {
        // This coroutine has no waiting yield, so it runs to completion within the StartCoroutine
        // call in BuyHearts.
        objWindowLoading.SetActive(true);

        int hearts = Singleton<CognitoManager>.Instance.GetHearts();
        int jewels = Singleton<CognitoManager>.Instance.GetJewels();

        // The new totals are computed first and nothing is saved until the jewel check passes. For
        // example, 10 jewels and a price of 15 give -5, which sends the player to the jewel shop
        // instead.
        int price = Singleton<CognitoManager>.Instance.GetPriceOfHeart(name);
        hearts += Singleton<CognitoManager>.Instance.GetValueOfHeart(name);
        jewels -= price;

        if (jewels < 0) {
            WindowClose(objWindowChargeHeart);
            WindowOpen(objWindowJewelShop);
            objWindowLoading.SetActive(false);
            yield break;
        }
        else {
            // Hearts and jewels are saved together, then the life timer is reset to match the new
            // heart count.
            Singleton<CognitoManager>.Instance.SetHearts(hearts);
            Singleton<CognitoManager>.Instance.SetJewels(jewels);
            Singleton<TimeManager>.Instance.SetLifeTimer();
        }

        SetJewelInit();
        WindowClose(objWindowChargeHeart);
        objWindowLoading.SetActive(false);
        // The spent amount is tracked as a negative price, for example "-15".
        Singleton<RiverServer>.Instance.UserTracking("hearts_shop", name, (-price).ToString());
        Singleton<RiverServer>.Instance.LogEvent("hearts_shop", "touched", name, price);
    }

    public void BuyItem(GameObject obj) {
        IAPItem virtualpack = Singleton<RiverPurchaseManager>.Instance.GetIAPItem(obj.name);

        // An unknown product name returns here, before the loading overlay appears and before
        // anything is logged.
        if (virtualpack == null)
            return;//when null

        StartCoroutine(WaitForItemPurchase(virtualpack));
        // The log is sent as soon as the purchase coroutine has started, before its result is
        // known.
        Singleton<RiverServer>.Instance.LogEvent("jewel_shop", "touched", virtualpack.ProductId, virtualpack.Jewels);
    }

    private IEnumerator WaitForItemPurchase(IAPItem virtualpack) {
        objWindowLoading.SetActive(true);
        // Waits for the store purchase coroutine; the outcome is then read from GetState rather
        // than returned.
        yield return StartCoroutine(Singleton<RiverPurchaseManager>.Instance.WaitForMacketPurchse(virtualpack));

        if (Singleton<RiverPurchaseManager>.Instance.GetState() == PurchaseResult.Complete) {
            int jewels = Singleton<CognitoManager>.Instance.GetJewels() + virtualpack.Jewels;
            Singleton<CognitoManager>.Instance.SetJewels(jewels);
            SetJewelInit();

            // The starter pack is recognised by an ordinal match on ItemId. It grants its jewels
            // like any pack, adds 3 of each of the three items, marks the pack purchased and hides
            // its button.
            if ("start_pack".Equals(virtualpack.ItemId, System.StringComparison.Ordinal)) {
                Singleton<CognitoManager>.Instance.SetItems(CognitoManager.key_item_cane, Singleton<CognitoManager>.Instance.GetItemCount(CognitoManager.key_item_cane) + 3);
                Singleton<CognitoManager>.Instance.SetItems(CognitoManager.key_item_spoon, Singleton<CognitoManager>.Instance.GetItemCount(CognitoManager.key_item_spoon) + 3);
                Singleton<CognitoManager>.Instance.SetItems(CognitoManager.key_item_pudding, Singleton<CognitoManager>.Instance.GetItemCount(CognitoManager.key_item_pudding) + 3);
                Singleton<CognitoManager>.Instance.SetStartPack("purchased");

                bntStarterPack.SetActive(false);

                WindowClose(objWindowStarterPack);
            }
            else {
                WindowClose(objWindowJewelShop);
            }


            Singleton<CognitoManager>.Instance.StartSynctoCognito();
            // Polls once per frame until the cloud sync finishes, and only then logs the
            // transaction; the loading overlay stays up the whole time.
            while (!Singleton<CognitoManager>.Instance.IsSyncDone) {
                yield return null;
            }


            Singleton<RiverServer>.Instance.LogTransaction(virtualpack.ItemId, "jewel_shop/"+SceneManager.GetActiveScene().name, virtualpack.Price);
        }

        // The overlay is hidden on every path, including purchases that did not complete.
        objWindowLoading.SetActive(false);
    }

    ////////////////////////////////////////////////////////////
    /////Change cursor position.
    public void SetStageSelect()
    {
        // Jumps without animation. currentLevel must lie between 1 and the number of level nodes.
        objCursorPoint.transform.position = objLevelPoint[(currentLevel-1)].position;
        mapCamera.SetPositionFromTransfrom(objCursorPoint.transform);
    }

    ////////////////////////////////////////////////////////////
    /////Roop for setting level.
    private void MoveNextStage()
    {
        // MaxStage is the last level created in SetLevelObject. Going past it would index outside
        // objLevelPoint.
        if ( currentLevel >= CognitoManager.MaxStage )
            return;
        StartCoroutine(OnMoveNextStage());
    }

    private IEnumerator OnMoveNextStage()
    {
        // Block index before and after the step. With 12 levels per block, level 12 gives 11/12 =
        // 0 and level 13 gives 12/12 = 1, so moving from 12 to 13 crosses blocks and the cursor
        // jumps instead of gliding.
        int preStage = (currentLevel-1)/CognitoManager.LevelsPerStage;
        currentLevel += 1;
        int afterStage = (currentLevel-1)/CognitoManager.LevelsPerStage;
        if (preStage != afterStage)
        {
            SetStageSelect();
        } 
        else 
        {
            List<Vector3> path = new List<Vector3>();
            path.Add(objCursorPoint.transform.position);
            path.Add(objLevelPoint[(currentLevel-1)].transform.position);
            // A two-point linear path from the cursor to the next node, tweened over 1 second.
            objCursorPoint.transform.DOLocalPath(path.ToArray(), 1f, PathType.Linear, PathMode.Full3D).SetEase(Ease.InOutCubic);
            mapCamera.SetPositionFromTransfrom(objCursorPoint.transform);
            // Waits out the tween's 1 second before the level is stored and a window opens.
            yield return new WaitForSeconds(1f);    
        }
        // The new level is saved as the start stage, so the play window that opens next shows it.
        Singleton<CognitoManager>.Instance.SetStartStage(currentLevel);

        // The rate-us window replaces the play window the one time it is shown.
        if ( currentLevel >= 5 && !bRateus ) {
            bRateus = true;
            WindowOpen(objWindowRateus);
        } else {
            WindowOpen(objWindowPlay);
        }
    }

    ////////////////////////////////////////////////////////////
    /////Open or close window.
    public void WindowOpen(GameObject obj)
    {
        StartCoroutine(OnWindowOpen(obj));
    }

    private IEnumerator OnWindowOpen(GameObject obj)
    {
        // If another window opened, close it first.
        if( objCurrentWindow != null )
        {
            yield return StartCoroutine(OnWindowClose(objCurrentWindow, string.Empty));
        }
        // Set state, after the close above has reset it.
        selectState = SelectState.POPUP;
        // Turn on alpha_window.
        alpha_window.SetActive(true);

        // Set before the content is filled, so Escape and the next WindowOpen see this window as
        // current.
        objCurrentWindow = obj;

        if(obj.Equals(objWindowPlay))
        {
            int stage = Singleton<CognitoManager>.Instance.GetStartStage();

            // Removes the mission icons instantiated on earlier openings, so they do not pile up.
            foreach (Transform child in obj.transform) {
                if (child.name.Contains("(Clone)"))
                    Destroy(child.gameObject);
            }

            TextMeshProUGUI stageText = obj.transform.FindChild("txtStageNumber").GetComponent<TextMeshProUGUI>();
            stageText.text = "Stage " + stage.ToString();

            List<Mission> mission = new List<Mission>();
            // Leaves the list empty when the level has no local data, and then no mission icons
            // are built.
            LoadMissionFromLocal(stage, mission);

            if (mission.Count > 0)
            {
                // Centres a row of Count-1 icons spaced 110 apart. With Count = 3, offsetX is -55
                // and the icons sit at -55 and 55; with Count = 2, one icon sits at 0.
                float offsetX = -(5f + 50) * (mission.Count - 2);

                Image itemImage = null;
                Text itemCount = null;

                // Starts at 1, so the first mission in the list gets no icon.
                for (int i=1; i<mission.Count; i++)
                {
                    MissionType missionType = mission[i].missionType;
                    GameObject missionObj = (GameObject)Instantiate(Resources.Load("Prefabs/window/mission_stageselect"));
                    missionObj.transform.SetParent(obj.transform);
                    missionObj.transform.localScale = Vector3.one;
                    Vector3 offset = new Vector3(offsetX + (i-1)*(105+5), 0, 0);
                    missionObj.transform.localPosition = offset;

                    itemImage = missionObj.transform.FindChild("item").GetComponent<Image>();
                    // Element 0 of mission_sprite belongs to mission type value 1.
                    itemImage.sprite = mission_sprite[(int)missionType-1];
                    itemImage.SetNativeSize();

                    itemCount = missionObj.transform.FindChild("count").GetComponent<Text>();
                    itemCount.text = mission[i].amount.ToString();
                }
            }

            // All stars are cleared first, then the first data.star are enabled, so a level with 2
            // stars lights play_stars[0] and [1].
            for (int i = 0; i < play_stars.Length; i++) {
                play_stars[i].SetActive(false);
            }

            CognitoManager.StageData data = Singleton<CognitoManager>.Instance.GetStageInfo(stage-1);

            for (int i = 0; i < data.star; i++) {
                play_stars[i].SetActive(true);
            }

        }
        else if (obj.Equals(objWindowAchievements)) {
            SetAchievementWindow(obj);
        }
        else if (obj.Equals(objWindowMoregames)) {
            // Only the link at countMoreGame is shown. With 3 links, successive openings show 0,
            // 1, 2 and then 0 again.
            Transform tf = obj.transform.FindChild("links");
            for (int i = 0; i < tf.childCount; i++) {
                tf.GetChild(i).gameObject.SetActive(i == countMoreGame);
            }
            tf = obj.transform.FindChild("links");
            countMoreGame = (countMoreGame + 1) % tf.childCount;
        }
        else if (obj.Equals(objWindowInvite)) {
            // Select-all starts on. If no friends are loaded yet they are requested; otherwise all
            // loaded friends are selected.
            Toggle toggle = obj.transform.FindChild("toggleSelectAll").GetComponent<Toggle>();
            toggle.isOn = true;

            if (FBFriendManager.Instance.friendList.Count == 0) {
                FBFriendManager.Instance.RequestInvatableFriends();
            } 
            else {
                FBFriendManager.Instance.SetSelectAll(toggle);
            }
        }

        // Waits for the open animation length that WindowControl.Open returns.
        yield return new WaitForSeconds(WindowControl.Open(obj));
    }

    public void WindowClose(GameObject obj)
    {
        WindowClose(obj, string.Empty);
    }

    private void WindowClose(GameObject obj, string arg)
    {
        StartCoroutine(OnWindowClose(obj, arg));
    }

    private IEnumerator OnWindowClose(GameObject obj, string arg)
    {
        // The dim layer is hidden immediately, before the close animation finishes.
        alpha_window.SetActive(false);
        // State is reset only after the close animation, so selectState stays POPUP and clicks on
        // levels stay blocked until then.
        yield return new WaitForSeconds(WindowControl.Close(obj));

        objCurrentWindow = null;
        obj.SetActive(false);
        selectState = SelectState.Select;

        // arg acts only with its matching window: "toplay" with the play window loads the game,
        // and "exit" with the end window returns to the title.
        if(obj.Equals(objWindowPlay))
        {
            if("toplay".Equals(arg))
            {
                LoadingGame();
            }
        }
        else if(obj.Equals(objWindowEnd))
        {
            if("exit".Equals(arg))
            {
                GoToTitleScene();
            }
        }
        else if(obj.Equals(objWindowAchievements)) {
            // The notification badge is refreshed because claims made in the window may have
            // changed it.
            SetAchievementsInit();
        }
    }

    ////////////////////////////////////////////////////////////
    /////Load game scene.
    private void LoadingGame()
    {
        // Hides the banner before the game scene loads.
        Singleton<GoogleAdmob>.Instance.Hide();
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneGame);
    }

    private void LoadMissionFromLocal(int level, List<Mission> mission) {
        // Null or empty data leaves the list unchanged.
        string sJson = LevelData.LoadLocaldata(level);
        if (!string.IsNullOrEmpty(sJson)) {
            JSONNode LoadMission = JSON.Parse(sJson);
            // Only the first entry of the "levels" array is read.
            JSONNode jsonMission = LoadMission["levels"][0];
            int amount = 0;
            // Each enum value is tried by its index from 0 to count-1, using its name as the JSON
            // key. A missing or zero amount adds nothing, so the list follows enum order and holds
            // only the nonzero missions.
            int missionTypes = System.Enum.GetNames(typeof(MissionType)).Length;
            for (int j=0; j<missionTypes; j++) {
                amount = jsonMission["mission"][((MissionType)j).ToString()].AsInt;
                if (amount != 0) {
                    MissionType missionType = (MissionType)j;
                    mission.Add(new Mission(amount, missionType));
                }
            }
        }
    }

    public void SetAchievementWindow(GameObject obj) {
        Transform parent;
        // Each child of "contents" is one achievement row, and its name is the achievement key.
        Transform scrollrect = obj.transform.FindChild("scrollrect");
        parent = scrollrect.FindChild("contents");
        if ( parent == null )
            return;

        string achievementKey;
        Transform trAchievement;
        Transform trStars;
        Slider slider;
        GameObject bntClaim;
        GameObject completed;
        GameObject innerbg_small;
        TextMeshProUGUI txtDesciption;
        TextMeshProUGUI txtProcess;
        TextMeshProUGUI txtJewels;

        for ( int i = 0; i < parent.childCount; i++ ) {
            trAchievement = parent.GetChild(i);
            slider = trAchievement.FindChild("Slider").GetComponent<Slider>();
            trStars = trAchievement.FindChild("stars");
            bntClaim = trAchievement.FindChild("bnt_claim").gameObject;
            completed = trAchievement.FindChild("completed").gameObject;
            innerbg_small = trAchievement.FindChild("innerbg_small").gameObject;
            txtDesciption = trAchievement.FindChild("description").GetComponent<TextMeshProUGUI>();
            txtProcess = trAchievement.FindChild("txtProcess").GetComponent<TextMeshProUGUI>();
            txtJewels = trAchievement.FindChild("txtJewels").GetComponent<TextMeshProUGUI>();

            achievementKey = trAchievement.name;
            AchievementKeeper keeper = Singleton<AchievementsManager>.Instance.GetAchievementKeeper(achievementKey);
            Achievement canClaimAchievement = Singleton<AchievementsManager>.Instance.GetCanClaimAchievement(achievementKey);
            Achievement currentAchievement = Singleton<AchievementsManager>.Instance.GetCurrentAchievement(achievementKey);
            // The claim button shows when a grade can be claimed. The row counts as completed when
            // no current achievement is left, which swaps the inner background for the completed
            // mark.
            bntClaim.SetActive(canClaimAchievement != null);
            completed.SetActive(currentAchievement == null);
            innerbg_small.SetActive(currentAchievement != null);

            GameObject star;
            // A completed row lights all 3 stars; otherwise stars are lit up to unlockGrade. This
            // loop only turns stars on.
            int starcount = currentAchievement == null ? 3 : keeper.unlockGrade;
            for (int j = 0; j < starcount; j++) {
                star = trStars.GetChild(j).FindChild("enabled").gameObject;
                star.SetActive(true);
            }
            
            if (currentAchievement != null) {
                // The slider shows the progress ratio, for example 7 of 10 is 0.7. The text caps
                // the count at the target, so 12 of 10 shows "10/10".
                slider.value = (float)keeper.count / (float)currentAchievement.countToUnlock;
                txtProcess.text = (keeper.count > currentAchievement.countToUnlock ? currentAchievement.countToUnlock : keeper.count) + "/" + currentAchievement.countToUnlock;
                txtDesciption.text = currentAchievement.Message;
                txtJewels.text = currentAchievement.Jewels.ToString();
            } 
            else {
                List<Achievement> achievements = Singleton<AchievementsManager>.Instance.GetAchievement(achievementKey);
                // A completed row shows the message of its last unlocked grade, at index
                // unlockGrade-1, and hides its progress and reward.
                txtDesciption.text = achievements[keeper.unlockGrade-1].Message;
                slider.gameObject.SetActive(false);
                txtProcess.gameObject.SetActive(false);
                txtJewels.gameObject.SetActive(false);
            }
        }
    }

    public void ClaimAchievements(GameObject obj) {
        // The claim returns the jewel reward, which is added to the player's total below.
        int jewel = Singleton<AchievementsManager>.Instance.ClaimAchievements(obj.name);
        int timeE = 0;
        int timeA = 0;

        // Five jewel icons fly from the claim button to the jewel counter and destroy themselves
        // when they arrive.
        for (int i = 0; i < 5; i++) {
            GameObject objJewels = Instantiate(objJewel) as GameObject;
            objJewels.transform.SetParent(objWindowAchievements.transform);
            objJewels.transform.position = obj.transform.position;
            objJewels.transform.localScale = Vector3.one;

            Sequence s = DOTween.Sequence();
            // Separate random eases for x and y make each icon's path curve differently. The int
            // Range excludes its upper bound, so Flash itself is never picked.
            timeE = UnityEngine.Random.Range((int)Ease.Linear, (int)Ease.Flash);
            timeA = UnityEngine.Random.Range((int)Ease.Linear, (int)Ease.Flash);
            s.Append(objJewels.transform.DOMoveX(imgJewel.transform.position.x, 1.5f).SetEase((Ease)timeE, 1.5f))
             .Join(objJewels.transform.DOMoveY(imgJewel.transform.position.y, 1.5f).SetEase((Ease)timeA, 1.5f))
             .OnComplete(() => Destroy(objJewels));
        }

        Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Drop, 1);
        int prejewels = Singleton<CognitoManager>.Instance.GetJewels();
        int jewels = prejewels + jewel;
        // The new total is saved at once, while the text counts up from the old value to the new
        // one over 2 seconds.
        Singleton<CognitoManager>.Instance.SetJewels(jewels);
        DOTween.To(() => prejewels, (x) => txtJewels.text = x.ToString(), jewels, 2f);
        Singleton<CognitoManager>.Instance.SaveAchievements();
        // Rows are rebuilt so the claimed grade's button, stars and progress update.
        SetAchievementWindow(objWindowAchievements);
        Singleton<RiverServer>.Instance.LogEvent("achievements", "claim", obj.name, jewel);
    }
}
