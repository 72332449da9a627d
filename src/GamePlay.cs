/*
 * Runs one match-three stage: StartLevel loads the level data and map and opens the goal window.
 * Update then sends input to a handler chosen by currentState. Swaps and item uses are passed to
 * Map, and CheckWin chooses between the fail window, a win with bonus or success window, and
 * continued play. currentState decides which input handler runs and whether the hint and idle
 * random-move timers tick. When the static isMEMode is set, the same level is replayed a set
 * number of times, with AutoTest picking moves and all animation times shortened. The wins are
 * tallied in a result window. Hearts, item counts and stage progress are read and written through
 * the CognitoManager singleton.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using TMPro;
using DG.Tweening;

/// <summary>
/// A single scene object that other code reaches through Instance, which Awake sets.
/// </summary>
public class GamePlay : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so it is only valid once this component has woken.
	/// </summary>
	public static GamePlay Instance = null;

	//===========================Begine Inspectors
	public Camera mainCamera;
	public GameObject outline_cursor;
	public int currentLevel;
	public int ItemKindCount;
	/// <summary>
	/// Score values per match shape, read by scoring code outside this class.
	/// </summary>
	public int bonusScore3Puzzle, bonusScore4Puzzle, bonusScoreCrossPuzzle, bonusScore5Puzzle, normalScore;	//score

	//prefab scale
	public float Scale_ItemX, Scale_ItemY;
	public float Scale_ObstacleX, Scale_ObstacleY;
	public float Scale_Mission_ItemX, Scale_Mission_ItemY;
	public float Scale_BackGroundX, Scale_BackGroundY;
	public float Scale_Effect_ItemX, Scale_Effect_ItemY;
	public int SQUARE_WIDTH;
	public int SQUARE_HEIGHT;
	//BackGroundMove
	public Image imgBackGround;
	/// <summary>
	/// Unused by the code here; StartLevel picks a random background offset instead of reading
	/// these.
	/// </summary>
	public int MAP_INIT_X, MAP_INIT_Y;
	//Mouse Control
	public float ItemDragThresholdX, ItemDragThresholdY;
	//Animation Control
	[HideInInspector]	public float TestAnimationTime;
	/// <summary>
	/// In ME mode StartLevel replaces these timings, and the ones below it, with TestAnimationTime
	/// so test runs play quickly.
	/// </summary>
	public float ItemMoveSpeed, ItemDropSpeed, ItemRemoveAnimationTime, ItemConbineGapTime;
	public float SquareRemoveAnimationTime;
	public float SmoothMovingGapTime;
	public float BonusAnimationTime;
	public float EffectLineTime;
	public float Effect4AnimationGapTime, Effect5AnimationGapTime, Effect5AnimationTime;
	public float EffectSpoonItemTime, EffectBagItemTime;
	public float SufflingTime;
	public float GetPointTime, NoMoreMatchTime;
	/// <summary>
	/// timeHintNextMove counts down in CheckHint and is reset to timeMaxHintNextMove by UnHint.
	/// </summary>
	public float timeHintNextMove, timeMaxHintNextMove;
	/// <summary>
	/// timeRandomMove counts down in CheckRandomMoving; once it fires it is re-armed to
	/// timeOutRandomMove plus the number of squares picked.
	/// </summary>
	public float timeRandomMove, timeOutRandomMove;

	//Item Drop Style
	public string ItemDropStyle;

	//Game Speed
	public int FPS;

	//Neighbor Probab
	public int neighborPointProbability;

	//MaxPoint
	public int maxPointPerItem;

	//Mission Star
	public GameObject MissionStarFill;

	[HideInInspector]
	public bool bBlockTest = false;

	//item buttons
	public Button[] bntItems;
	public GameObject[] paticleItems;
	/// <summary>
	/// Name of the booster button last chosen in ItemMode; it is also the key for item counts,
	/// analytics and Map.RemoveSpecialItem.
	/// </summary>
	string selelctItemKey;

	//Combo
	public GameObject objCombo;
	public Sprite[] spritePuzzle;
	public Sprite[] spriteSquare;

	//prefabs
	public GameObject[] puzzleObjects;
	public GameObject[] obstracleObjects;
	public GameObject[] tileObjects;
	public GameObject[] particleList;
	public Transform prefab_items;
	public Transform prefab_obstacle;
	public Transform prefab_effects;
	public Transform prefab_square;
	public Transform prefab_happytime;
	/// <summary>
	/// Three-slot array, one object per star.
	/// </summary>
	public GameObject[] MissionStar = new GameObject[3];

	/// <summary>
	/// Counts test runs that ended in a win; it is reset by StartLevel(level, testCount) and shown
	/// by ShowTestResult.
	/// </summary>
	private int MEWinCount = 0;
	/// <summary>
	/// Static, so ME mode stays set for every GamePlay instance, not only this one.
	/// </summary>
	public static bool isMEMode = false;
	/// <summary>
	/// Test runs still to play; StartLevel decrements it and shows the results when it reaches 0.
	/// </summary>
	int METestCount = 1;
	int METestCountMax = 1;
	public TextMeshProUGUI txtMETestCount;
	public TextMeshProUGUI txtMEWinCount;
	public TextMeshProUGUI txtMEPercent;


	//Stage
	[HideInInspector]	public Item selectBlock;
	/// <summary>
	/// Set through BlockInput; while true, clicks in both Playing and ItemMode are ignored.
	/// </summary>
	bool bBlockInput = false;
	/// <summary>
	/// The pieces of the next available move from Map.FindNextMove; they are highlighted by Hint
	/// and skipped by RandomMoving.
	/// </summary>
	List<Item> hintItems = new List<Item>();
	/// <summary>
	/// Filled by FindRandomItems with up to 16 squares, four per board quarter.
	/// </summary>
	List<Square> randomSquare = new List<Square>();

	[HideInInspector]	public GameState currentState;
	[HideInInspector]	public int explosionCount = 0;
	[HideInInspector]	public bool bBounusTime;
	[HideInInspector]	public DateTime GameStartTime;

	//Game Data
	[HideInInspector]	public int LimitMoves;
	public MissionManager missionManager;
	public CumberEventManager eventManager;
	/// <summary>
	/// Static, so it is shared by all instances; true from a click on a movable piece until the
	/// mouse is released or a swap fires.
	/// </summary>
	static bool bMouseDown = false;

	/// <summary>
	/// Creates both managers here so they exist before Start calls StartLevel.
	/// </summary>
	void Awake(){
		Instance = this;
		missionManager = new MissionManager();
		eventManager = new CumberEventManager ();
	}

	void Start () {
		bBlockTest = false;

		// The level must be known before SetInitItems, because each booster's lock state compares
		// currentLevel with its unlock level.
		currentLevel = Singleton<CognitoManager>.Instance.GetStartStage();

		SetInitItems (false);

		Singleton<RiverServer> .Instance.LogScreen("gameplay");

		StartLevel(currentLevel);

	}

	/// <summary>
	/// Updates every booster button from the unlock level and stored count of the item named after
	/// the button's parent. A locked item shows "Lv." plus its unlock level. An unlocked one shows
	/// its count, with 0 or a negative stored value shown as "+", and the chosen item's count gets
	/// a punch tween when bAnimate is true.
	/// </summary>
	public void SetInitItems(bool bAnimate)
	{
		int count = 0;
		int unlockLevel = 0;
		TextMeshProUGUI txtCounts = null;
		TextMeshProUGUI txtunlocksLevel = null;

		foreach(Button uis in bntItems)
		{
			Transform item = uis.transform.parent;

			// Each button's parent must have the children locking, bg_count, count and
			// txtlocklevel.
			GameObject objLocked = item.FindChild("locking").gameObject;
			GameObject objCounts = item.FindChild("bg_count").gameObject;
			txtCounts = item.FindChild("count").GetComponent<TextMeshProUGUI>();
			txtunlocksLevel = item.FindChild("txtlocklevel").GetComponent<TextMeshProUGUI>();

			unlockLevel = Singleton<CognitoManager>.Instance.GetItemUnlockLevel(item.name);

			bool can = currentLevel >= unlockLevel;

			uis.interactable = can;
			objCounts.SetActive (can);
			txtCounts.gameObject.SetActive (can);
			objLocked.SetActive (!can);
			txtunlocksLevel.gameObject.SetActive (!can);

			if (can) {
				count = Singleton<CognitoManager>.Instance.GetItemCount (item.name);
				if (count < 0) {
					count = 0;
				}
				txtCounts.text = count == 0 ? "+" : count.ToString ();
				if (bAnimate && item.name.Equals (selelctItemKey)) {
					txtCounts.transform.DOPunchScale(Vector3.one, 2.0f, 10, 1.0f);
				}
			} else {
				txtunlocksLevel.text = "Lv." + unlockLevel.ToString ();
			}
		}

		// Always hides the item-mode overlay, so calling this also leaves the visual state of item
		// mode.
		UIManager.Instance.alpha_item.SetActive (false);
	}

	/// <summary>
	/// Entry point for ME mode: testCount runs are played, so METestCount and METestCountMax start
	/// equal. For example, 10 means ten runs, and then ShowTestResult.
	/// </summary>
	public void StartLevel(int level, int testCount)
	{
		METestCount = testCount;
		METestCountMax = testCount;
		MEWinCount = 0;
		RiverLogger.debug = false;
		GameStartTime = DateTime.Now;
		StartLevel (level);
	}

	/// <summary>
	/// Sets up one attempt at a level. Outside ME mode it reloads the level JSON, or returns to
	/// stage select past the last stage. In ME mode it reuses the LevelData already loaded and
	/// consumes one test run. It spends a heart in both modes, then rebuilds events, map and
	/// missions.
	/// </summary>
	public void StartLevel(int level)
	{
		RectTransform outSquire = imgBackGround.transform.parent.GetComponent<RectTransform> ();
		// The offset is random within the range that keeps the background covering its parent. For
		// example, a 1200-wide image in an 800-wide parent gets x between -400 and 0.
		float x = UnityEngine.Random.Range (-(imgBackGround.rectTransform.rect.width - outSquire.rect.width), 0);
		float y = UnityEngine.Random.Range (0, imgBackGround.rectTransform.rect.height - outSquire.rect.height);
		imgBackGround.rectTransform.anchoredPosition = new Vector2 (x, y);

		// Stays WaitConfirm until the goal window is dealt with. In ME mode the state is set to
		// Playing at the end of this method.
		currentState = GameState.WaitConfirm;
		currentLevel = level;
		if (!isMEMode) {
			if (currentLevel > CognitoManager.MaxStage) {
				UIManager.Instance.GotoStageSelect ();
				return;
			}
			LevelData.LoadDataFromLocalJSON (currentLevel);
		} else {
			if (METestCount == 0) {
				ShowTestResult ();
				return;
			}
			METestCount--;
		}
		ReduceHeartCount ();
		LimitMoves = LevelData.limitMoves;
		Map.Instance.maxCol = LevelData.maxCol;
		Map.Instance.maxRow = LevelData.maxRow;
		explosionCount = 0;
		BlockCursorDisable ();

		// Shows the first three puzzle probabilities from the level data, joined by slashes.
		UIManager.Instance.txtMapInfo.text = LevelData.puzzleProbability[0] + "/" + LevelData.puzzleProbability[1] + "/"  + LevelData.puzzleProbability[2];

		setEventInformation ();
		// The old map must be removed before LoadMap builds the new one from the loaded map and
		// item data.
		Map.Instance.RemoveMap ();
		Map.Instance.LoadMap (LevelData.LoadMapData, LevelData.LoadItemData);

		//this will set mission icons
		setMissionInfomation ();

		//goal
		if (!isMEMode) {
			Singleton<SoundEffect>.Instance.PlaySoundRandom (SoundEffect.BackGround);
			UIManager.Instance.WindowOpen (UIManager.Instance.objWindowGoal);
		} else {
			float testTime = TestAnimationTime;
			ItemMoveSpeed = testTime;
			ItemDropSpeed = testTime;
			ItemRemoveAnimationTime = testTime;
			ItemConbineGapTime = testTime;
			SmoothMovingGapTime = testTime;
			BonusAnimationTime = testTime;
			EffectLineTime = testTime;
			Effect5AnimationTime = testTime;
			Effect4AnimationGapTime = testTime;
			Effect5AnimationGapTime = testTime;
			EffectBagItemTime = testTime;
			SufflingTime = testTime;
			GetPointTime = testTime;
			NoMoreMatchTime = testTime;
			UIManager.Instance.objWindowMETestResult.SetActive (false);
			UIManager.Instance.objWindowGoal.SetActive (false); 
			// Starts the hint search in ME mode. If a move exists, the search coroutine itself
			// calls AutoTest, so the run starts both here and there.
			FindHintItems (false);
			AutoTest ();
			currentState = GameState.Playing;
		}
	}

	/// <summary>
	/// Clears earlier events first, so a retried level does not stack the events of the previous
	/// attempt.
	/// </summary>
	void setEventInformation () 
	{ 
		eventManager.InitComberEvent ();
		for (int i = 0; i < LevelData.cumberEvent.Count; i++) 
		{
			eventManager.AddCumberEvent (LevelData.cumberEvent [i]); 
		}
	}

	void setMissionInfomation()
	{
		GameObject topInfo = GameObject.Find("top_info_mission");
		missionManager.InitMission (topInfo, LevelData.requestMissions);
		UIManager.Instance.SetLimitMoveText(LimitMoves);
		UIManager.Instance.SetStageNumber(currentLevel);
	}

	/// <summary>
	/// Does nothing at zero hearts, so the count never goes below 0. When it changes, the life
	/// notification is updated to the new count.
	/// </summary>
	public void ReduceHeartCount()
	{
		int count = Singleton<CognitoManager> .Instance.GetHearts();

		if (count > 0) {
			Singleton<CognitoManager>.Instance.SetHearts( --count );
			Singleton<TimeManager> .Instance.SetLifeNotification(count);
		}
	}

	/// <summary>
	/// Adds one heart whenever the stored count is not negative; there is no upper limit here.
	/// </summary>
	public void PlusHeartCount()
	{
		int count = Singleton<CognitoManager> .Instance.GetHearts();

		if (count >= 0) {
			Singleton<CognitoManager>.Instance.SetHearts( ++count );
		}
	}

	/// <summary>
	/// Only Playing and ItemMode read board input. In ME mode, Playing skips input, hints and
	/// random moves because AutoTest drives play.
	/// </summary>
	void Update(){
		switch (currentState) {
			
		case GameState.WaitConfirm:
			break;
		case GameState.ShowMission:
			break;
		case GameState.Playing:
			if (!isMEMode) {
				GetInputPlaying ();
				CheckHint ();
				CheckRandomMoving ();
			}
			break;
		case GameState.ItemMode:
			GetInputItemMode ();
			break;
		}

		GlobalKey ();

	}

	/// <summary>
	/// Asks Map for a move. If none exists the board is regenerated; otherwise Map plays the move
	/// it found.
	/// </summary>
	public void AutoTest() 
	{
		List<Item> autoMove = Map.Instance.FindNextMove (true);
		if (autoMove.Count == 0)
		{
			Map.Instance.ReGenItems();
		}
		else
		{
			Map.Instance.GetAutoMoveItem (autoMove);
		}
	}

	/// <summary>
	/// The win rate uses integer division, so 7 wins out of 9 runs shows 77%. The test time counts
	/// from GameStartTime, set in StartLevel(level, testCount).
	/// </summary>
	void ShowTestResult()
	{
		currentState = GameState.TestResult;
		UIManager.Instance.objWindowMETestResult.SetActive (true);
		txtMETestCount.text = "TestCount : " + METestCountMax.ToString();
		txtMEWinCount.text = "WinCount : " + MEWinCount.ToString ();
		txtMEPercent.text = "Percent : " + (MEWinCount * 100 / METestCountMax).ToString() + "%, \nTestTime : " + (DateTime.Now - GameStartTime).ToString();
	}

	/// <summary>
	/// Escape or E is handled in Popup, ItemMode and Playing, in this order. An open settings menu
	/// is closed first. Otherwise item mode is left. Otherwise the end window opens if no window is
	/// open, or the current window is closed.
	/// </summary>
	void GlobalKey(){
		switch(currentState) {
		case GameState.Popup:
		case GameState.ItemMode:
		case GameState.Playing:
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.E))
			{
				if(SettingManager.Instance.IsOpen)
				{
					SettingManager.Instance.ToggleMenu ();
				}
				else if( currentState == GameState.ItemMode ){
					ResumeGameFromItem();
				}
				else if ( UIManager.Instance.objWindowCurrent == null ) {
					UIManager.Instance.WindowOpen (UIManager.Instance.objWindowEnd);
				} else {
					UIManager.Instance.WindowClose(UIManager.Instance.objWindowCurrent);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Picks the action by the clicked object's name. An unmatched name does nothing except play
	/// the button sound, which plays on every call.
	/// </summary>
	public void Clicked( GameObject clickedUIItem ){
		string seletedBntTag = clickedUIItem.name;

		if( "end_bnt_playon" .Equals( seletedBntTag ) ){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowEnd);
		}
		else if( "end_bnt_x" .Equals( seletedBntTag ) ){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowEnd);
		}
		else if( "success_bnt_replay" .Equals( seletedBntTag ) ){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowSuccess, "replay");
		}
		else if( "success_bnt_next" .Equals( seletedBntTag ) ){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowSuccess, "toselect");
		}
		else if( "fail_bnt_retry" .Equals( seletedBntTag ) ){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowFail, "retry");
		}
		else if( "fail_bnt_endgame" .Equals( seletedBntTag ) || "fail_bnt_x" .Equals( seletedBntTag )){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowFail, "exit");
		}
		else if( "exit_bnt_exit" .Equals( seletedBntTag ) ){
			UIManager.Instance.WindowClose(UIManager.Instance.objWindowEnd, "exit");
		}
		else if( "fail_bnt_move5" .Equals( seletedBntTag ) ){
			UIManager.Instance.BuyExtra(CognitoManager.key_extra_5moves);
		}
		else if("success_bnt_share".Equals(seletedBntTag))
		{
			SocialManager.Instance.ShareLevelup (currentLevel);
		}

		Singleton<SoundEffect>.Instance.PlaySoundRandom(SoundEffect.Button);
	}

	/// <summary>
	/// Object.Destroy takes effect after the current frame, so childCount does not shrink while
	/// this loop runs and every child is reached.
	/// </summary>
	public void DestoryCloneTag(){
	
		for (int i = 0; i < prefab_happytime.childCount; i++) {
			GameObject.Destroy (prefab_happytime.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// In item mode a click uses the selected booster on the first piece hit that is tagged items.
	/// The square under it must allow CanMoveRemoveItem.
	/// </summary>
	public void GetInputItemMode()
	{
		//this will check whether a user has pressed on buttons or not
		PointerEventData ps = new PointerEventData(EventSystem.current);
		ps.position = Input.mousePosition;

		if (Input.GetMouseButtonDown (0) && !bBlockInput) {
			List<RaycastResult> myResult = new List<RaycastResult>();
			EventSystem.current.RaycastAll(ps, myResult);
			GameObject clickedUIItem = null;
			foreach (RaycastResult eventdata in myResult)
			{
				//so what's the game object has tags.. anyway, we get the all objects. 
				if (eventdata.gameObject.tag == "items")
				{
					clickedUIItem = eventdata.gameObject;
					break;
				}
			}

			if( clickedUIItem ){
				RiverLogger.Log("Choosed jelly for using item .. "+ clickedUIItem);
				Transform parent = clickedUIItem.transform.parent;
				Item item = parent.GetComponent<ItemObject>().GetScript();
				Square stayOnSquare = item.GetStaysquare();

				if( stayOnSquare.CanMoveRemoveItem() ){
					// The coroutine switches the state to ItemEffect at once, so Update stops
					// calling this method and the same booster can't fire twice.
					StartCoroutine(OnWaitDoneItemEffect( stayOnSquare ));
					Singleton<RiverServer>.Instance.UserTracking("item_use", selelctItemKey, "-1");
				}
			}
		}
	}

	/// <summary>
	/// Order matters: hide the overlay and lock the booster buttons, wait for Map to finish the
	/// effect, then spend one item. ResumeGameFromItem then calls SetInitItems, which re-enables
	/// the buttons by unlock level and shows the new count.
	/// </summary>
	IEnumerator OnWaitDoneItemEffect( Square square ){
		UIManager.Instance.alpha_item.SetActive (false);
		currentState = GameState.ItemEffect;

		for (int i=0 ; i<bntItems.Length ; i++) {
			bntItems[i].interactable = false;
		}

		yield return StartCoroutine ( Map.Instance .RemoveSpecialItem( square, selelctItemKey ));
		ReduceItemCount( selelctItemKey );

		ResumeGameFromItem ();

		Singleton<RiverServer> .Instance .LogEvent("item", "use", selelctItemKey);
	}

	/// <summary>
	/// Takes one from the stored count without a lower bound; SetInitItems shows negative counts as
	/// 0.
	/// </summary>
	private void ReduceItemCount( string itemKey ){
		int count = Singleton<CognitoManager>.Instance.GetItemCount(itemKey);
		Singleton<CognitoManager>.Instance.SetItems( itemKey, --count );

		Singleton<AchievementsManager>.Instance.RegisterEvent (itemKey, 0);
	}

	/// <summary>
	/// A piece can be swapped in two ways. The first is to click it and then click a neighbouring
	/// piece while the cursor is shown. The second is to press on it and drag past the threshold. A
	/// click that lands on no piece clears the drag state.
	/// </summary>
	public void GetInputPlaying()
	{
		//this will check whether a user has pressed on buttons or not
		PointerEventData ps = new PointerEventData(EventSystem.current);
		ps.position = Input.mousePosition;

		if (Input.GetMouseButtonDown (0))
		{
			//not allowed to take a click
			if (bBlockInput || SettingManager.Instance.IsOpen) {
				return;
			}
			List<RaycastResult> myResult = new List<RaycastResult>();
			EventSystem.current.RaycastAll(ps, myResult);

			GameObject clickedUIItem = null;
			foreach (RaycastResult eventdata in myResult)
			{
				//so what's the game object has tags.. anyway, we get the all objects. 
				if (eventdata.gameObject.tag == "items")
				{
					clickedUIItem = eventdata.gameObject;
					break;
				}



			}

			//this could be.... cut or pressed ine buttons
			if (clickedUIItem)
			{

				Item bSelect = selectBlock;
				Transform parent = clickedUIItem.transform.parent;
				selectBlock = parent.GetComponent<ItemObject> ().GetScript ();

				// A piece whose square cannot release it is not selected, and the previous
				// selection is lost as well.
				if (!selectBlock.GetStaysquare ().CanMoveItemOut ()) {
					selectBlock = null;
					return;
				}

				bMouseDown = true;
				//select directions buttons
				if (outline_cursor.gameObject.activeInHierarchy && bSelect != null && bSelect.GetStaysquare ().GetNeighbors ().Contains (selectBlock.GetStaysquare ())) { //swap condition.
					// Difference from the first piece to the second. For example, first at col 2
					// row 3 and second at col 3 row 3 gives (1, 0).
					Vector2 dxdy = new Vector2();
					dxdy.x = selectBlock.Col - bSelect.Col;
					dxdy.y = selectBlock.Row - bSelect.Row;

					if (dxdy.x == 0 && dxdy.y == 0) {
						return;
					}

					ItemNormal itemNormal = ((ItemNormal)bSelect);
					itemNormal.Swap (dxdy);
					BlockCursorDisable ();
					bMouseDown = false;
				} else {
					// The first click, or a click on a piece that is not a neighbour, only moves
					// the cursor onto this piece and arms the drag.
					if (selectBlock != null) {
						BlockCursrEnable (selectBlock.GetStaysquare ());
					}
				}
			} else {
				bMouseDown = false;
				BlockInput (false);
			}
		} 
		else if( bMouseDown && Input.GetMouseButtonUp(0) ){

			bMouseDown = false;
			BlockInput (false);
		}
		else if (bMouseDown && selectBlock != null) {

			// Drag while the button is held: the pointer offset is measured in screen pixels from
			// the selected piece's screen position.
			Vector2 dxdy = new Vector2();
			float xx = ps.position.x - mainCamera.WorldToScreenPoint (selectBlock.Position).x;
			float yy = ps.position.y - mainCamera.WorldToScreenPoint (selectBlock.Position).y;

			// Horizontal movement wins when both axes pass their thresholds. With a threshold of
			// 30 and xx = -45, dxdy becomes (-1, 0). The division by the absolute value keeps only
			// the sign.
			if ( ItemDragThresholdX < Mathf.Abs(xx) ) {
				dxdy.x = xx/Mathf.Abs(xx);
				dxdy.y = 0;
			} else if ( ItemDragThresholdY < Mathf.Abs(yy) ){
				dxdy.x = 0;
				dxdy.y = yy/Mathf.Abs(yy);
			} else{ 
				return;
			}

			// Clearing bMouseDown first means one drag gives at most one swap.
			bMouseDown = false;
			ItemNormal itemNormal = ((ItemNormal)selectBlock);
			itemNormal.Swap (dxdy);
			BlockCursorDisable ();
		}
	}

	/// <summary>
	/// Runs while the timer is positive. When it crosses zero it picks squares, plays a sound 30%
	/// of the time and starts their moves. If no square was found, the timer stays at or below zero
	/// and this method does nothing more.
	/// </summary>
	void CheckRandomMoving() {
		if (timeRandomMove > 0) {
			timeRandomMove -= Time.deltaTime;
			if (timeRandomMove <= 0) {
				FindRandomItems ();
				if (randomSquare.Count > 0) {
					//sound random Moving
					if (30 > UnityEngine.Random.Range (0, 100)) {
						Singleton<SoundEffect>.Instance.PlaySound (SoundEffect.Special, 3);
					}
					StartCoroutine (RandomMoving ());
					// Adding the square count matches the one-second wait each square takes in
					// RandomMoving. For example, a timeout of 5 with 12 squares gives 17 seconds.
					timeRandomMove = timeOutRandomMove + randomSquare.Count;
				}
			}
		}
	}

	/// <summary>
	/// Moves the squares one after another. A square holding a hint piece is skipped so the hint
	/// stays where it is.
	/// </summary>
	IEnumerator RandomMoving() {
		
		for (int i = 0; i < randomSquare.Count; i++) {
			Square square = randomSquare [i];
			if (!hintItems.Contains (square.GetItem())) {
				yield return StartCoroutine (OnRandomMoving (square));
			}
		}
	}

	IEnumerator OnRandomMoving(Square square) {
		square.RandomMove ();
		yield return new WaitForSeconds (1.0f);
	}

	/// <summary>
	/// Splits the board into four quarters and tries to pick four random squares in each. Each
	/// quarter stops after maxCol*maxRow draws, so a quarter with few movable squares can give
	/// fewer than four.
	/// </summary>
	public void FindRandomItems() {

		int count = 0;
		int limit = 0;
		randomSquare.Clear ();

		for (int i = 0; i < 2; i++) { //x 4등분(히스토그램)
			for (int j = 0; j < 2; j++) { //y 4등분(히스토그램)
				//4문분에서 4번씩 찾기. 단, 못찾으면 Col * Row 만큼 찾은 하도록 unlimit를 걸어둠.
				limit = Map.Instance.maxCol * Map.Instance.maxRow;
				for (count = 4; count > 0; ) {
					limit--;
					if (limit < 0)
						break;
					// Random.Range with int arguments excludes the upper bound, so the row drawn
					// is below (i + 1) * (maxRow / 2).
					int row = UnityEngine.Random.Range (i * Map.Instance.maxRow / 2, (i + 1) * (Map.Instance.maxRow / 2));
					int col = UnityEngine.Random.Range (j * Map.Instance.maxCol / 2, (j + 1) * (Map.Instance.maxCol / 2));
					Square square = Map.Instance.GetSquare (row, col);
 					if (square.CanRandomMove () && !randomSquare.Contains (square)) {
						randomSquare.Add (square);
						count--;
					}
				}
			}
		}

		// Shuffles the list in place from the back. Because the integer Range excludes i - 1, each
		// slot is swapped with a strictly earlier one.
		for (int i = randomSquare.Count; i > 1; i--) {// 순서섞기
			int rand = UnityEngine.Random.Range(0, i - 1);
			Square value = randomSquare[rand];
			randomSquare[rand] = randomSquare[i - 1];
			randomSquare[i - 1] = value;
		}
	}

	/// <summary>
	/// Hints light up once, when the timer crosses zero with a known move. The timer stays at or
	/// below zero until UnHint re-arms it.
	/// </summary>
	void CheckHint() {

		if (timeHintNextMove > 0) {
			timeHintNextMove -= Time.deltaTime;
			if (timeHintNextMove <= 0 && hintItems.Count > 0) {
				Hint ();
			}
		}
	}

	void Hint() {
		for (int i = 0; i < hintItems.Count; i++) {
			hintItems [i].Hint ();
		}
	}

	public void UnHint() {

		timeHintNextMove = this.timeMaxHintNextMove;
		for (int i = 0; i < hintItems.Count; i++) {
			hintItems [i].UnHint ();
		}
	}

	/// <summary>
	/// Searches only in Playing or ItemEffect, so hint searches are skipped during other states
	/// such as shuffling or bonus.
	/// </summary>
	public void FindHintItems(bool bTest)
	{
		if (currentState == GameState.Playing || currentState == GameState.ItemEffect) {
			StartCoroutine (OnFindHintItems (bTest));
		}
	}

	/// <summary>
	/// With no move left, or when bTest forces it, the state becomes Suffling for NoMoreMatchTime
	/// with the no-match banner shown. Then the state returns to Playing and Map regenerates the
	/// items. In ME mode a found move makes the automatic test continue.
	/// </summary>
	IEnumerator OnFindHintItems(bool bTest) {
		hintItems.Clear ();
		hintItems = Map.Instance.FindNextMove (false);
		if (hintItems.Count == 0 || bTest) { 
			currentState = GameState.Suffling;
			UIManager.Instance.imgNoMatchMore.SetActive(true);
			//Suffling effect..

			yield return new WaitForSeconds (NoMoreMatchTime);
			currentState = GameState.Playing;

			UIManager.Instance.imgNoMatchMore.SetActive(false);
			Map.Instance.ReGenItems ();

		} else if (isMEMode) {
			AutoTest ();
		}
	}

	/// <summary>
	/// Reads the number of explosions counted since the last check, then resets it. Below 3 shows
	/// nothing, 3–4 shows Great, 5–6 shows Amazing, and anything above 6 shows Incredible.
	/// </summary>
	void CheckCombos()
	{
		if (explosionCount >= 3) {
			if (explosionCount <= 4) {//3,4
				ShowCombo (ComboType.Great);
			} else if (explosionCount <= 6) {//5,6
				ShowCombo (ComboType.Amazing);
			} else {//7,8
				ShowCombo (ComboType.Incredible);
			}
		}
		explosionCount = 0;
	}

	public void  ShowCombo(ComboType type) {
		if (isMEMode) {
			return;
		}
		StartCoroutine (OnShowCombo (type));
	}

	/// <summary>
	/// The combo animator's State value is held for two seconds, then reset to 0 before the object
	/// is hidden.
	/// </summary>
	IEnumerator OnShowCombo(ComboType type) {
		objCombo.SetActive (true);
		Animator ani = objCombo.GetComponent<Animator> ();
		if (ani != null) {
			ani.SetInteger("State", (int)type);
			yield return new WaitForSeconds (2.0f);
			ani.SetInteger ("State", 0);
		}
		objCombo.SetActive (false);
	}

	/// <summary>
	/// Decides what follows a settled board. With no moves left and the missions unmet, the level
	/// fails: the fail window opens, or ME mode starts the next run. With missions met and moves
	/// left, the bonus runs. With missions met and exactly zero moves, the level succeeds.
	/// Otherwise play continues.
	/// </summary>
	public void CheckWin()
	{
		if (isMEMode) {
			if (LimitMoves <= 0 && !MissionManager.Instance.IsWin ()) {
				StartLevel (currentLevel);
			} else if (LimitMoves >= 0 && MissionManager.Instance.IsWin ()) {
				BlockInput (true);
				if (LimitMoves > 0) {//time out는 아니지만.. 마무리가 안되어있으면.. 
					Map.Instance.BonusProcess (UIManager.Instance.txtLimitAmount.transform.position);
					currentState = GameState.BonusPlaying;
				} else { // 성공
					MEWinCount++;
					StartLevel (currentLevel);
				}
			} else {
				CheckCombos ();
				AutoTest ();
			}
		} else {
			if (LimitMoves <= 0 && !MissionManager.Instance.IsWin ()) {
				UIManager.Instance.WindowOpen (UIManager.Instance.objWindowFail, "retry");
			} else if (LimitMoves >= 0 && MissionManager.Instance.IsWin ()) {
				BlockInput (true);//성공.
				// If CheckWin runs again after the state becomes BonusPlaying, the win is not
				// logged a second time.
				if (currentState == GameState.Playing) {// just successed
					// D3 pads the level to three digits, so level 7 gives stage007.
					string eventLabel = "stage" + currentLevel.ToString ("D3");
					Singleton<RiverServer> .Instance .LogEvent ("gameplay", eventLabel, "win", LimitMoves);
					Singleton<RiverServer> .Instance .UserTracking (eventLabel, "win", MissionManager.Instance.GetRemainMissionData());
				}
				if (LimitMoves > 0) {//time out는 아니지만.. 마무리가 안되어있으면.. 
					Map.Instance.BonusProcess (UIManager.Instance.txtLimitAmount.transform.position);
					currentState = GameState.BonusPlaying;
				} else {
					UIManager.Instance.WindowOpen(UIManager.Instance.objWindowSuccess);
				}
			} else {
				CheckCombos ();
				FindHintItems (false);
				BlockInput (false);
			}
		}
	}

	/// <summary>
	/// Stores whether the stage was cleared, the current score, and stars as the score percent
	/// divided by 100. A capped 300 percent gives 3 stars, 250 gives 2.
	/// </summary>
	public void SaveDataStage(bool bSuccess)
	{
		CognitoManager.StageData data = new CognitoManager.StageData ();
		data.isOpened = bSuccess;
		data.score = missionManager.GetMission (MissionType.score).amount; 
		data.star = GetScorePercent () / 100;
		Singleton<CognitoManager>.Instance.SaveCurrentStage (currentLevel, data);

		if (bSuccess) {
			int stars = Singleton<CognitoManager>.Instance.GetScoreStars();
			Singleton<AchievementsManager>.Instance.RegisterEvent(AchievementType.stars, stars);
		}
	}

	//here we check score with type..
	public int GetScorePercent()
	{
		int per = 0;
		Mission tmpScore = missionManager.GetMission (MissionType.score);
		if (tmpScore != null) {
			Mission tmpScoreOther = LevelData.GetMission (MissionType.score);
			if (tmpScoreOther != null) {
				per = 100 * tmpScore.amount / tmpScoreOther.amount;
				if (per > 300) { per = 300; }
			}
		}
		return per;
	}

	/// <summary>
	/// Same follow-up as the continue branch of CheckWin, without the win checks.
	/// </summary>
	void CheckAfterCombine() {
		CheckCombos ();
		if (isMEMode) {
			AutoTest ();
		} else {
			FindHintItems (false);
			BlockInput (false);
		}
	}

	public void BlockInput( bool block ){
		bBlockInput = block;
	}

	public void BlockCursrEnable(Square square) {
		outline_cursor.SetActive (true);
		// The cursor is sized to the item scale and placed on the square.
		outline_cursor.transform.localScale = new Vector3(Scale_ItemX, Scale_ItemY, 1);
		outline_cursor.transform.localPosition = square.Position;
	}

	public void BlockCursorDisable() {
		outline_cursor.SetActive (false);
	}

	/// <summary>
	/// Ignored while input is blocked. With items in stock it enters ItemMode and shows the
	/// overlay; with none it opens the buy window instead.
	/// </summary>
	public void ItemMode( GameObject obj ){
		if ( bBlockInput ) {
			return;
		}
		BlockCursorDisable();
		selelctItemKey = obj.name;
		int itemCount = Singleton<CognitoManager>.Instance.GetItemCount(obj.name);

		if (itemCount > 0) {
			currentState = GameState.ItemMode;
			UIManager.Instance.alpha_item.SetActive (true);
		} else {
			UIManager.Instance.WindowOpen(UIManager.Instance.objWindowItemBuy);
		}
	}

	public string GetSelectItemKey() {
		return selelctItemKey;
	}

	/// <summary>
	/// Returns to normal play and refreshes the booster buttons, which also hides the item overlay.
	/// </summary>
	public void ResumeGameFromItem(){
		currentState = GameState.Playing;
		SetInitItems (false);
	}
}
