/*
 * Runs the match-3 board: it holds one Square per cell in row-major order, creates items with
 * weighted random types, finds runs and crossings, scores and removes them, refills the board, and
 * handles shuffles, booster items, hints and the end-of-level bonus. LoadMap needs maxRow and
 * maxCol set first; it fills the weight tables, then the squares, then the items. A swap is read
 * by MoveFromUserCombine, and the result goes to RemoveCombines, which scores, drops items and
 * calls CheckCombine. CheckCombine calls RemoveCombines again, so cascades repeat until no run is
 * left. The commonPuzzles counts are raised on each item creation and turned back into weights
 * after each removal pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Map:MonoBehaviour{
	/// <summary>
	/// One weighted entry of a spawn pool: probability is an integer weight on a percent scale, and
	/// count tallies how many items of that type have been created (used only for the common pool).
	/// </summary>
	public class Puzzle{
		public ItemType type;
		public int probability = 0;
		public int count = 0;
	}
	public enum DropStyle{
		vertical,diagonal
	}
	public enum ParticleStyle{
		explosion_puzzle,explosion_4_horizen,explosion_4_vertical,explosion_3x3_1,explosion_3x3_2,explosion_3x3_3,explosion_5,
		happytime_back,happytime_move
	}
	
	/// <summary>
	/// Set in Awake; RoundSquares also reaches the board through it instead of through this.
	/// </summary>
	public static Map Instance;
	
	/// <summary>
	/// Overwritten from GamePlay in LoadMap before any position is computed from it.
	/// </summary>
	private int MAP_INIT_X = -276;
	private int MAP_INIT_Y = -276;
	/// <summary>
	/// Board width; must be set before LoadMap, since every flat index is row * maxCol + col.
	/// </summary>
	[HideInInspector]
	public int maxCol;
	/// <summary>
	/// Board height; row 0 is the bottom row, because "down" edges look at row-1 and new items
	/// spawn above and drop.
	/// </summary>
	[HideInInspector]
	public int maxRow;
	/// <summary>
	/// Left edge after centring a board of fewer than 8 columns inside the 8-wide area; see the
	/// worked value in LoadMap.
	/// </summary>
	[HideInInspector]
	public int MAP_START_X;
	[HideInInspector]
	public int MAP_START_Y;
	
	/// <summary>
	/// Square type codes, row-major with index row * maxCol + col, cast straight to SquareType.
	/// </summary>
	private int[] mapSquare;
	/// <summary>
	/// Same layout as mapSquare; a value of 0 or more fixes the item type for that cell, and a
	/// negative value asks GenItemInit for a random one.
	/// </summary>
	private int[] mapItem;
	//맨위줄
	private int TOP_ROW;
	/// <summary>
	/// Filled in row-major order by GenSquares, so GetSquare can index it as row * maxCol + col;
	/// cells of type none are kept so the indexing holds.
	/// </summary>
	private List<Square> squares = new List<Square>();
	
	// brick test
	private int[] testBlock =
	{
		0,0,1,2,3,1,2,0,
		2,1,0,0,3,2,2,3,
		1,0,1,0,4,2,2,3,
		0,1,1,2,4,4,0,4,
		1,0,0,1,1,3,2,1,
		0,0,1,3,0,0,3,0,
		1,4,5,1,1,4,5,0,
		0,1,0,0,1,1,0,3
	};

	/// <summary>
	/// Pool built from level missions; each weight is that mission's share of the summed mission
	/// amounts.
	/// </summary>
	private List<Puzzle> missionPuzzles = new List<Puzzle>();

	//CommonPuzzle 리스트에는 gem 종류별 확률이 퍼센트까지 정수로만 있다.
	private List<Puzzle> commonPuzzles = new List<Puzzle>();

	//각각 나올수 있는 id값들
	public static string[] VHPattern = 
	{
		"11100",
		"11110",
		"11111",
		"01110",
		"01111",
		"00111"
	};
	
	private void Awake()
	{
		Instance = this;
	}
	
	/// <summary>
	/// The order matters: InitItemProbability must fill commonPuzzles before GenItems, whose
	/// GenItemInit draws from it, and squares must exist before items are placed on them.
	/// </summary>
	public void LoadMap(int[] pMap, int[] pMapItem)
	{
		mapSquare = pMap;
		mapItem   = pMapItem;
		MAP_INIT_X = GamePlay.Instance.MAP_INIT_X;
		MAP_INIT_Y = GamePlay.Instance.MAP_INIT_Y;
		// Shifts the start by half a square for each missing column so the board stays centred;
		// with a width of 80 and 6 columns the start moves by 40 * 2 = 80.
		MAP_START_X = MAP_INIT_X + GamePlay.Instance.SQUARE_WIDTH/2 * (8 - maxCol);
		MAP_START_Y = MAP_INIT_Y + GamePlay.Instance.SQUARE_HEIGHT/2 * (8 - maxRow);

		InitItemProbability();

		GenSquares();
		GenItems();
	}
	
	/// <summary>
	/// Walks rows outer and columns inner so squares are appended in the order GetSquare expects.
	/// </summary>
	private void GenSquares()
	{
		for(int row = 0; row < maxRow; row++){
			for(int col = 0; col < maxCol; col++){
				GenSquare(row, col);
			}
		}
	}
	
	/// <summary>
	/// Turns on the border pieces of each non-empty square. An edge shows where the neighbour is
	/// off-board or of type none; "down" looks at row-1 and "up" at row+1.
	/// </summary>
	private void RoundSquares()
	{
		GameObject[] objs = new GameObject[4];
		
		Square neighbors = null;
		Square square = null;
		
		for(int row = 0; row < maxRow; row++){
			for(int col = 0; col < maxCol; col++){
				square = Instance.GetSquare(row, col);
				if(square.squareType != SquareType.none){
					neighbors = Instance.GetSquare(row, col-1);
					objs[0] = square.GetSquareObject().transform.FindChild("left").gameObject;
					if( neighbors == null || neighbors.squareType == SquareType.none ){
						objs[0].SetActive(true);
					}
					
					neighbors = Instance.GetSquare(row, col+1);
					objs[1] = square.GetSquareObject().transform.FindChild("right").gameObject;
					if( neighbors == null || neighbors.squareType == SquareType.none ){
						objs[1].SetActive(true);
					}
					
					neighbors = Instance.GetSquare(row-1, col);
					objs[2] = square.GetSquareObject().transform.FindChild("down").gameObject;
					if( neighbors == null || neighbors.squareType == SquareType.none ){
						objs[2].SetActive(true);
					}
					
					neighbors = Instance.GetSquare(row+1, col);
					objs[3] = square.GetSquareObject().transform.FindChild("up").gameObject;
					if( neighbors == null || neighbors.squareType == SquareType.none ){
						objs[3].SetActive(true);
					}
					
					// Corner pieces only show where both adjacent edges are active and the
					// diagonal cell is also empty or off-board. The test reads activeInHierarchy,
					// so an edge that is active in the prefab also counts.
					if( objs[0].activeInHierarchy && objs[2].activeInHierarchy ){
						neighbors = Instance.GetSquare(row-1, col-1);
						if(neighbors == null || neighbors.squareType == SquareType.none){
							square.GetSquareObject().transform.FindChild("leftdown").gameObject.SetActive(true);
						}
					}
					if( objs[0].activeInHierarchy && objs[3].activeInHierarchy ){
						neighbors = Instance.GetSquare(row+1, col-1);
						if(neighbors == null || neighbors.squareType == SquareType.none){
							square.GetSquareObject().transform.FindChild("lefttop").gameObject.SetActive(true);
						}
					}
					
					if( objs[1].activeInHierarchy && objs[2].activeInHierarchy ){
						neighbors = Instance.GetSquare(row-1, col+1);
						if(neighbors == null || neighbors.squareType == SquareType.none){
							square.GetSquareObject().transform.FindChild("rightdown").gameObject.SetActive(true);
						}
					}
					if( objs[1].activeInHierarchy && objs[3].activeInHierarchy ){
						neighbors = Instance.GetSquare(row+1, col+1);
						if(neighbors == null || neighbors.squareType == SquareType.none){
							square.GetSquareObject().transform.FindChild("righttop").gameObject.SetActive(true);
						}
					}
				}
				
			}
		}
	}
	
	/// <summary>
	/// Creates the square even for type none and only skips loading its visuals, so the list keeps
	/// one entry per cell.
	/// </summary>
	public void GenSquare(int row, int col)
	{
		Square square = null;
		int mapValue   = mapSquare[row * maxCol + col];
		SquareType map = (SquareType)mapValue;

		square = new Square(row, col, map);
		square.SetParent(GamePlay.Instance.prefab_square);			

		if(map != SquareType.none){
			square.LoadObjects();
		}
		// Appending here is what makes squares[row * maxCol + col] valid; squares must be
		// generated in row-major order.
		squares.Add(square);
	}

	
	
	/// <summary>
	/// Places the starting items. Fixed types from mapItem are placed directly, and other cells get
	/// a random type that GenItemInit keeps from forming a run. Lava and bag squares are registered
	/// with their events, the lava count becomes the lava mission amount, and the common weights
	/// are then rebuilt from the counts.
	/// </summary>
	public void GenItems()
	{
		int lavamoundCount = 0;	// InitItemProbability 미션개수파악, lavaMound 개수 파악, 미션 셋팅해줌
		
		for(int row = 0; row < maxRow; row++){
			for(int col  = 0; col < maxCol;  col++){
				Square square = GetSquare(row, col);
				
				if(square.CanMoveItemIn()){
					int setItem = mapItem[row * maxCol + col];
					// Only cells that can take an item read mapItem; other cells never get an item
					// here.
					if(setItem >= 0){
						GenItem(square,(ItemType)setItem).NormalIn(square);
						//CumberEventManager add
						switch((ItemType)setItem){
							case ItemType.lava:
								// The event is created the first time its item type is met, so
								// later cells of the same type only add their square to it.
								if(GamePlay.Instance.eventManager.GetCumberEvent(CumberEventType.event_lava) == null){
									GamePlay.Instance.eventManager.AddCumberEvent(CumberEventType.event_lava);
								}
								CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_lava).AddEvent(square);
								// Counts every lava item placed, so the lava mission amount equals
								// the number of lava items on the starting board.
								lavamoundCount++;
								break;
							case ItemType.bag:
								if(GamePlay.Instance.eventManager.GetCumberEvent(CumberEventType.event_bag) == null){
									GamePlay.Instance.eventManager.AddCumberEvent(CumberEventType.event_bag);
								}
								CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_bag).AddEvent(square);
								break;
							default :
								break;
						}
					}else{
						GenItemInit(square).NormalIn(square);
					}
				}
			}
		}
		
		//용암미션 개수 세팅	
		if(GamePlay.Instance.eventManager.GetCumberEvent(CumberEventType.event_lava) != null){
			// Reached only when at least one lava item was placed, since only then does the lava
			// event exist.
			Mission lavaMission = LevelData.GetMission(MissionType.lava);
			if(lavaMission != null){
				lavaMission.amount = lavamoundCount;
			}
		}
		// Weights now favour the types that appeared least during setup.
		ResettingCommonPuzzlesProbability();	
	}
	
	public void ReGenItems()
	{
		StartCoroutine(OnReGenItems());
	}
	
	/// <summary>
	/// Shuffles every movable item to a new square, waits for the move animation, then runs
	/// CheckCombine so any run the shuffle made is removed before CheckWin is called.
	/// </summary>
	private IEnumerator OnReGenItems()
	{
		List<Square> shafflingSquareList = new List<Square>();
		float time = GamePlay.Instance.SufflingTime;
		
		// Input, the hint and the cursor are turned off before any item moves, so the player
		// cannot act on a board that is half shuffled.
		GamePlay.Instance.BlockInput(true);
		GamePlay.Instance.UnHint();
		GamePlay.Instance.BlockCursorDisable();
		for(int row = 0;row < maxRow; row++){
			for(int col = 0; col < maxCol; col++){
				Square square = GetSquare(row,col);
				// Only squares whose item can move out take part; every other square keeps its
				// item.
				if(square.CanMoveItemOut()){
					shafflingSquareList.Add(square);
				}
			}
		}
		// 랜덤중복으로 인해 cube 깨짐현상이 발생, 쪼개서 셔플링함
		ListShuffle(shafflingSquareList);
		// ListShuffle has already reassigned the items, so GetItem here returns each square's new
		// item, which then animates into place.
		for(int i = 0;i < shafflingSquareList.Count;i++){
			shafflingSquareList[i].GetItem().SuffleMoveIn(shafflingSquareList[i]);
		}
				
		yield return new WaitForSeconds(time);
		// Waiting for the nested coroutine means CheckWin only runs after every cascade has
		// finished.
		yield return StartCoroutine(CheckCombine());
		GamePlay.Instance.CheckWin ();
		
	}
	
	// 타일내에서 조합할 수 있는게 있다면 */
	public void ListShuffle(List<Square> list)
	{
		// Takes the items before any square is reassigned, so the list reflects the board as it
		// was.
		List<Item> itemlist = new List<Item>();								
		for(int i=0;i<list.Count;i++){
			itemlist.Add(list[i].GetItem());		
		}
		
		// 아이템리스트 셔플링
		int n = itemlist.Count;  
		// Random.Range with ints excludes its upper bound, so s is always below n. Each swap
		// therefore moves the item at n, which gives a single cycle: for two or more items, no
		// item keeps its index.
		while (n>1){
			n--;  
			int s = Random.Range(0,n);
			Item item = itemlist[s];
			itemlist[s] = itemlist[n];
			itemlist[n] = item;  
		}		
		
		// Fills the squares in list order. For each square it tries the remaining items from index
		// 0 and skips any that would make three in a row with two neighbours.
		int shuffleitemindex = 0;
		int shufflesquareindex = 0;
		while(itemlist.Count>0){
			// Every remaining item was rejected for this square, so the index resets to 0 and the
			// else branch is skipped, which places the first remaining item without checks.
			if(shuffleitemindex > itemlist.Count-1){
				// 조합할 수 있는 시도횟수를 아이템 개수만큼 시도함, 포기 완전 셔플링
				shuffleitemindex=0;
			}else{
				ItemType type = itemlist[shuffleitemindex].itemType;
				int row;
				int col;
				
				// Squares later in the list have not been reassigned yet, so their checks compare
				// against the item each one held before the shuffle.
				row = list[shufflesquareindex].Row;
				col = list[shufflesquareindex].Col;
				
				// b b ? b b
				if(col>1){
					// Checks the two squares to the left; the col > 1 guard keeps both on the
					// board, so GetSquare does not return null.
					Square neighbor = GetSquare(row,col-1);
					if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
						neighbor = GetSquare(row,col-2);
						if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
							shuffleitemindex++;
							continue;
						}
					}
				}
				
				// b			
				// b
				// ?
				// b
				// b
				if(row>1){
					// Same test on the two squares below, which are in rows filled earlier in
					// row-major order.
					Square neighbor = GetSquare(row-1,col);
					if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
						neighbor = GetSquare(row-2,col);
						if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
							shuffleitemindex++;
							continue;
						}
					}
				}
				// b b ? b b
				if(col<maxCol-2){
					// Two squares to the right; inside the list these still hold their pre-shuffle
					// items.
					Square neighbor = GetSquare(row,col+1);
					if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
						neighbor = GetSquare(row,col+2);
						if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
							shuffleitemindex++;
							continue;
						}
					}
				}
				
				// b			
				// b
				// ?
				// b
				// b
				if(row<maxRow-2){
					// Two squares above, also still holding pre-shuffle items when they are in the
					// list.
					Square neighbor = GetSquare(row+1,col);
					if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
						neighbor = GetSquare(row+2,col);
						if(neighbor.CanMoveRemoveItem() && neighbor.GetItem().itemType == type){
							shuffleitemindex++;
							continue;
						}
					}
				}
			}
			// Reached when the item passed every check, or through the fallback above.
			list[shufflesquareindex].SetItem(itemlist[shuffleitemindex]);
			itemlist.RemoveAt(shuffleitemindex);
			shufflesquareindex++;
			// The next square starts again from the first remaining item.
			shuffleitemindex=0;
		}
	}

	/* 특수 아이템 종류별 제거 처리 */
	public IEnumerator RemoveSpecialItem(Square clickedsq, string itemkey) 
	{
		// Handles one booster used on clicked square. Spoon, cane and pudding collect the items to
		// clear, play their effect and remove them as one combine; plus1 only raises points and
		// returns early.
		RiverLogger.Log("RemoveSpecialItem::selectitem = " + itemkey);
		
		List<Combine> combines = new List<Combine>();
		List<Item>    subCombines = new List<Item>();
		Square square = null;

		// The row is walked from right to left, so the first collected item is the rightmost one
		// and the spoon effect sweeps leftward to the last.
		if (itemkey.Equals (CognitoManager.key_item_spoon)) {
			for (int col=maxCol-1; col>=0; col--) {
				square = GetSquare(clickedsq.Row, col);
			
				if (square != null && square.CanMoveRemoveItem()) {
					subCombines.Add(square.GetItem());
				}
			}
			yield return StartCoroutine(OnEffectSpoonItem(subCombines));

		} else if (itemkey.Equals (CognitoManager.key_item_cane)) {
			// Collects every removable item on the board that has the clicked item's type.
			ItemType itemtype = clickedsq.GetItem().itemType;
			for (int row=0; row<maxRow;row++) {
				for(int col=0; col<maxCol;col++)  {
					square = GetSquare (row, col);
					
					if (square != null && square.CanMoveRemoveItem()) {
						if(square.GetItem().itemType == itemtype){
							subCombines.Add (square.GetItem());
						}
					}
				}
			}
			yield return StartCoroutine(OnEffectStickItem(clickedsq));
		} else if (itemkey.Equals (CognitoManager.key_item_pudding)) {
			// 중심좌표 + any8
			for (int row=-1; row<2; row++) {
				for(int col=-1; col<2; col++) {
					// The 3x3 block around the clicked square; cells off the board come back null
					// from GetSquare and are skipped.
					square = GetSquare (clickedsq.Row+row, clickedsq.Col+col);
					if (square != null && square.CanMoveRemoveItem()) {
						subCombines.Add (square.GetItem ());
					}
				}
			}
			yield return StartCoroutine(OnEffectPuddingItem(clickedsq));
		} else if (itemkey.Equals (CognitoManager.key_item_plus1)) {
			// Adds one point to each movable normal item of the clicked type and plays a particle
			// on it; nothing is removed, so no cascade or event pass follows.
			ItemType itemType = clickedsq.GetItem().itemType;
			
			for(int row=0;row<maxRow;row++){
				for(int col=0;col<maxCol;col++){
					square = GetSquare(row, col);
					if(square!=null && square.CanMoveItemOut()
					   && square.GetItem().itemType == itemType 
					   && square.GetItem() is ItemNormal) {
						OnEffectPlus1Item(square);
						
						ItemNormal item = (ItemNormal) square.GetItem();
						item.Point++;
					}
				}
			}
			Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 2);
			yield break;
		}
		
		
		// Every collected item goes into one combine, removed with bOnlySelf set, and the event
		// pass and win check then follow through CombineCheckDone.
		Combine combine = new Combine();
		combine.AddItems(subCombines);		
		combines.Add(combine);
		yield return StartCoroutine(RemoveCombines(combines, true));
		yield return StartCoroutine(CombineCheckDone());
	}
	
	/// <summary>
	/// Shows the spoon effect at the first collected item's square, waits 2 seconds after
	/// triggering it, then tweens it to the last collected item's square over EffectSpoonItemTime
	/// before hiding it.
	/// </summary>
	private IEnumerator OnEffectSpoonItem(List<Item> subCombines) 
	{
		GameObject effect      = GamePlay.Instance.paticleItems[0];
		effect.SetActive(true);
		effect.transform.localPosition = subCombines[0].GetStaysquare().Position;
		
		Animator animator = effect.GetComponent <Animator>();
		animator.SetTrigger("play");
		yield return new WaitForSeconds(1.0f + 1.0f);
		animator.SetTrigger("idle");
		
		effect.transform.DOLocalMove(subCombines[subCombines.Count-1].GetStaysquare().Position, 
			GamePlay.Instance.EffectSpoonItemTime);
		yield return new WaitForSeconds(GamePlay.Instance.EffectSpoonItemTime); 	// 끝나는 시간
		effect.SetActive(false);
	}
	
	/// <summary>
	/// Plays the cane effect at the clicked square for 2.5 seconds, then switches it back to idle
	/// and hides it.
	/// </summary>
	private IEnumerator OnEffectStickItem(Square square) 
	{
		GameObject effect = GamePlay.Instance.paticleItems[1];		
		effect.SetActive(true);
		effect.transform.localPosition = square.Position;

		Animator animator = effect.GetComponent <Animator>();
		animator.SetTrigger("play");
		yield return new WaitForSeconds(1.17f + 1.33f);
		animator.SetTrigger("idle");
		
		effect.SetActive(false);
	}
	
	private IEnumerator OnEffectPuddingItem(Square square) 
	{
		GameObject effect = GamePlay.Instance.paticleItems[2];
		effect.SetActive(true);
		effect.transform.localPosition = square.Position;

		Animator animator = effect.GetComponent <Animator>();
		animator.SetTrigger ("play");
		yield return new WaitForSeconds(1.33f + 1.0f);
		animator.SetTrigger ("idle");

		effect.SetActive (false);		
	}

	/// <summary>
	/// Makes a new copy of the particle for each affected square, puts it under the happytime
	/// parent at z -2, and destroys it after 2 seconds.
	/// </summary>
	private void OnEffectPlus1Item(Square square) 
	{
		GameObject effect = Instantiate (GamePlay.Instance.particleList[0]) as GameObject;

		effect.SetActive (true);
		effect.transform.SetParent(GamePlay.Instance.prefab_happytime);	
		effect.transform.localPosition = new Vector3(square.PositionX, square.PositionY, -2);
		effect.transform.localScale = new Vector3(1,1,1);


		DestroyObject(effect, 2.0f);
	}
	
	
	/// <summary>
	/// A random type with no vertical spawn offset.
	/// </summary>
	public Item GenItem(Square square)
	{
		return GenItem (square, false, 0.0f);
	}
	
	//만들어진 item의 주인공을 common에서 찾아 count를 내림
	public void DecreaseCount(ItemType type)
	{
		// Lookup is by type; a type not in the common pool, such as an obstruction, leaves every
		// count unchanged.
		Puzzle find = commonPuzzles.Find (
			delegate(Puzzle obj) {
			return obj.type == type;
			});
		if(find != null){
			find.count--;
		}
	}
	//만들어진 item의 주인공을 common에서 찾아 count를 올림
	public void IncreaseCount(ItemType type)
	{
		// Called from GetItemClass for each created item, so counts track everything spawned since
		// InitItemProbability reset them.
		Puzzle find = commonPuzzles.Find (
			delegate(Puzzle obj) {
			return obj.type == type;
			});
		if(find != null){
			find.count++;
		}
	}
	
	
	/// <summary>
	/// Rebuilds both pools from LevelData. A mission maps to an item type as missionType - 1, the
	/// inverse of the + 1 used in GetAutoMoveItem. Only missions whose type is in limitLimitKind
	/// are counted.
	/// </summary>
	public void InitItemProbability()
	{
		int sumAmount = 0;
		missionPuzzles.Clear();
		commonPuzzles.Clear();
		
		//no special item
		for(int i=0; i<LevelData.requestMissions.Count; i++){
			// First pass only sums the amounts, since every weight below needs the total.
			ItemType  itemType = (ItemType)(LevelData.requestMissions[i].missionType - 1);
			if(LevelData.limitLimitKind.Contains(itemType)){
				sumAmount += LevelData.requestMissions[i].amount;
			}
		}
		
		for(int i=0; i<LevelData.requestMissions.Count; i++){
			ItemType  itemType = (ItemType)(LevelData.requestMissions[i].missionType - 1);
			if(LevelData.limitLimitKind.Contains(itemType)){
				Puzzle missionPuzzle= new Puzzle();
				missionPuzzle.type = itemType;
				// Integer percent of the total. Red 30 and blue 10 give a sum of 40, so red gets
				// 75 and blue 25; three missions of 10 each get 33, adding up to 99.
				missionPuzzle.probability = 100 * LevelData.requestMissions[i].amount / sumAmount ;
				missionPuzzles.Add(missionPuzzle);
			}
		}
		
		for(int i=0;i<LevelData.limitLimitKind.Count;i++){
			Puzzle commonPuzzle = new Puzzle();
			commonPuzzle.type  = LevelData.limitLimitKind[i];
			commonPuzzle.count = 0;
			// Even integer split with counts reset to 0; with 6 kinds each weight is 16.
			commonPuzzle.probability = (100/(LevelData.limitLimitKind.Count));
			commonPuzzles.Add(commonPuzzle);
		}
	}
	
	/// <summary>
	/// Weights the common pool inversely to how often each type has been created.
	/// </summary>
	private void ResettingCommonPuzzlesProbability(){
		int sumCount = 0;
		//sumcount를 구하는 공식.commonPuzzles의 각 count를 취합
		for(int i=0;i<commonPuzzles.Count;i++) sumCount += commonPuzzles[i].count;
		
		//공식 100 - 100 * count / sumCount
		foreach(Puzzle item in commonPuzzles){
			// Counts of 20, 10 and 10 give a sum of 40 and weights of 50, 75 and 75, so the type
			// created most becomes the least likely next draw.
			item.probability = 100 - 100 * item.count / sumCount;
		}

	}
		
	/// <summary>
	/// Two rolls. The first sends the pick to the mission pool, if it has any entry, with `probability`
	/// percent odds, otherwise to the common pool. The second walks the cumulative weights of that pool.
	/// </summary>
	private ItemType GetItemProbability(int probability)
	{
		// The first roll is in 0..99, so a probability of 30 sends 30 percent of draws to the
		// mission pool while that pool has entries.
		int random = Random.Range(0, 100);
		List<Puzzle> puzzles = null;
		
		//2. random <  puzzleProbability //추가로 아이템 생성하는 함수 
		if(random >= probability || missionPuzzles.Count == 0){
			// Any roll at or above the threshold, or an empty mission pool, falls back to the
			// common pool.
			puzzles = commonPuzzles;
		} else {
			puzzles = missionPuzzles;
		}
		
		int totalProbability = 0;
		for(int i=0; i<puzzles.Count; i++){
			totalProbability += puzzles[i].probability;
		}
		
		// 1. full random
		random = Random.Range(0, totalProbability);
		
		// Walks the cumulative weights. With 50, 75 and 75 the total is 200; rolls 0..49 pick the
		// first type, 50..124 the second and 125..199 the third.
		int currentValue = 0;
		for(int i=0; i<puzzles.Count; i++){
			currentValue += puzzles[i].probability;
			if(random < currentValue){
				return puzzles[i].type;
			}
		}
		// Reached only when the chosen pool's weights add up to zero. The type is then one of the
		// pool's, picked evenly.
		random = Random.Range(0, puzzles.Count);
		return puzzles[random].type;
	}

	// 특수퍼즐사용할때 아이템만들어주는 확률 */
	private bool IsDestrictPuzzle(PuzzlePrb prb)
	{
		// Gives true with LevelData.puzzleProbability[prb] percent odds, rolling in 0..99.
		int rand = Random.Range(0, 100);
		int destrictIndex = (int)prb;
		
		// An enum value past the end of the table counts as a failed roll.
		if(destrictIndex >= LevelData.puzzleProbability.Length){
			return false;
		}
		if( rand < LevelData.puzzleProbability[destrictIndex] ){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Used for refills. It draws types until one passes the neighbour checks or every kind has
	/// been rejected; each check is applied only on a chance roll. createPostionY lifts the start
	/// position so the item can drop in.
	/// </summary>
	public Item GenItem(Square square, bool allow3, float createPostionY)
	{
		int row = square.Row;
		int col = square.Col;
		List<ItemType> badIDList = new List<ItemType>();
		ItemType type = ItemType.red;
		
		while(true){
			bool bPossible = true;
			
			// Entry 0 of the probability table sets the mission-pool odds for each draw.
			type = GetItemProbability(LevelData.puzzleProbability[0]);
			
			//1. item type이 겹치지 않아야함.
			if(badIDList.Contains(type) == false){
				
				Square nerghbor;
				//2.이웃한 같은 타일이 없어야함, 특수퍼즐 가능할때 필요한 조건삽입
				if(IsDestrictPuzzle(PuzzlePrb.CROSS)){
					// When the CROSS roll passes, a type equal to the left, right or lower
					// neighbour is rejected.
					if(col > 0){
						//1.ㅡㅣ가능
						nerghbor = GetSquare(row, col-1);
						if(nerghbor.CanMoveRemoveItem() && nerghbor.GetItem().itemType == type){
							bPossible = false;
						}
					}
					if(col < maxCol-1){
						nerghbor = GetSquare(row, col+1);
						if(nerghbor.CanMoveRemoveItem() && nerghbor.GetItem().itemType == type){
							bPossible = false;
						}
					}
					if(row > 0){
						nerghbor = GetSquare(row-1, col);
						if(nerghbor.CanMoveRemoveItem() && nerghbor.GetItem().itemType == type){
							bPossible = false;	
						}
					}
				}

				// A separate roll decides whether the square above must also differ.
				if(IsDestrictPuzzle(PuzzlePrb.MATCH3)){
					if(row < maxRow-1){
						nerghbor = GetSquare(row+1, col);
						if(nerghbor.CanMoveRemoveItem() && nerghbor.GetItem().itemType == type){
							bPossible = false;	
						}
					}
				}
				
				// A passing type ends the loop; otherwise it is remembered and not checked again.
				if(bPossible) break;
				
				// The loop also ends once the rejected list is as long as limitLimitKind; the last
				// drawn type is then kept even though it failed.
				badIDList.Add(type);
			}
			
			//1번 루틴에서 다 건너뜀
			if(LevelData.limitLimitKind.Count <= badIDList.Count) break;
		}
		
		// An offset of 300, as passed by SmoothIn, starts the item that far above its square.
		return GetItemClass(square.Position+new Vector3(0,createPostionY,0), type);
	}
	
	/// <summary>
	/// Fixed type at the square's position; the type still counts toward commonPuzzles through
	/// GetItemClass.
	/// </summary>
	public Item GenItem(Square square, ItemType itemType)
	{
		return GetItemClass(square.Position, itemType);
	}
	
	/// <summary>
	/// Used for the starting board. It lists every common type that is not blocked by a same-type
	/// pair to its left or below and picks one at random. Items are placed row by row from the
	/// bottom, so those are the only neighbours already filled.
	/// </summary>
	public Item GenItemInit(Square square)
	{	
		int row = square.Row;
		int col = square.Col;
		List<ItemType> badIDList = new List<ItemType>();
		ItemType type = ItemType.red;
		
		//init 시 테스트 아이템 생성
		if(GamePlay.Instance.bBlockTest){
			
			// Test layout indexed with the row flipped, so the table's first line is row 7; this
			// indexing fits only an 8-wide board of up to 8 rows.
			type = (ItemType)(testBlock[(7-row) * 8 + col]);
			return GetItemClass(square.Position, type);
		}
		
		// row 세로 - col가로
		{
			// badIDList here collects the types that pass, and the random pick below is taken from
			// it.
			for(int i = 0 ; i < (commonPuzzles.Count); i++){
				bool isBadItem = true;
				type = commonPuzzles[i].type;
				
				//1. - 쪽 이웃 검사
				if(col > 1){
					// A pair at col-1 and col-2 matching the type would complete a run of three.
					Square nerghbor = GetSquare(row, col-1);
					//col-1 roll과 col-2 row가 이웃된 타일이다.
					if(nerghbor.GetItem()!= null){
						if(nerghbor.GetItem().itemType == type){
							nerghbor = GetSquare(row,col-2);
							if(nerghbor.GetItem() != null){
								if(nerghbor.GetItem().itemType == type){
									isBadItem = false;
								}//adjacent 타일이 유효하고 같은 타입이면 isBadItem = false
					
							}// 타일이 유효하지 않다면 나가리
						}//타일타입이 없거나 달라도 나가리
					}
				}
				
				// A pair at col-2 and col-3 also rules the type out, even if col-1 differs.
				if(col >2 ){
					Square nerghbor = GetSquare(row, col-2);
					if(nerghbor.GetItem()!= null){
						if(nerghbor.GetItem().itemType == type){
							nerghbor = GetSquare(row,col-3);
							if(nerghbor.GetItem() != null){
								if(nerghbor.GetItem().itemType == type) {
									isBadItem = false;
								} // adjacent 타일이 유효하고 같은 타입이면 isBadItem = false
							}							
						}	
					}
				}
				
				//2. 이까지 검사 상하 이웃검사
				if(row > 1){
					// The same two tests down the column, using the rows below.
					Square nerghbor = GetSquare(row-1, col);
						if(nerghbor.GetItem()!= null){
							if(nerghbor.GetItem().itemType == type){
								nerghbor = GetSquare(row-2,col);
								if(nerghbor.GetItem()!= null){
									if(nerghbor.GetItem().itemType == type){
									isBadItem = false;
								} // adjacent 타일이 유효하고 같은 타입이면 isBadItem = false
							}	
						}
					}
				}
				
				if(row > 2 ){
					Square nerghbor = GetSquare(row - 2, col);
					if(nerghbor.GetItem()!= null){
						if(nerghbor.GetItem().itemType == type){
							nerghbor = GetSquare(row-3,col);
							if(nerghbor.GetItem() != null){
								if(nerghbor.GetItem().itemType == type){
									isBadItem = false;
								} // adjacent 타일이 유효하고 같은 타입이면 isBadItem = false
							}						
						}	
					}
				}
				
				// Only types with no blocking pair in any direction are kept.
				if(isBadItem) badIDList.Add(type);
			}
		}
		
		
		
		// Random.Range with ints excludes its upper bound, so any index of the list can be picked.
		int typeIdx = Random.Range(0, badIDList.Count);
		type = badIDList[typeIdx];
		
		return GetItemClass(square.Position, type);
	}
	
	
	/// <summary>
	/// Every creation raises the type's count first. Only the six colours and the three obstruction
	/// types listed below produce an item.
	/// </summary>
	private Item GetItemClass(Vector3 vector3, ItemType itemType)
	{
		IncreaseCount(itemType);
		//아이템을 생성한다. 생성된 아이템과 관련된 commonpuzzle의 count값을 증가시킨다.
		Item item = null;
		switch(itemType){
		case ItemType.red:
		case ItemType.orange:
		case ItemType.yellow:
		case ItemType.green:
		case ItemType.blue:
		case ItemType.violet:
			item = new ItemNormal(itemType);
			break;
		
		case ItemType.crocodile:	// colledble
		case ItemType.lava:	
		case ItemType.bag:
			item = new ItemObstruction(itemType);
			break;
		}
		
		item.LocalPosition = vector3;
		return item;
	}
	
	/// <summary>
	/// Returns null off the board, which the neighbour scans rely on; for example, with maxCol 8,
	/// row 2 and col 3 map to index 19.
	/// </summary>
	public Square GetSquare(int row, int col)
	{
		if(row < 0 || row > maxRow-1 || col < 0 || col >(maxCol-1)) return null;
		return squares[row * maxCol + col];
	}
	
	/// <summary>
	/// Checks both swapped items for runs through their own square. For each item it builds a 5-bit
	/// mask over a window two cells either side, first vertically, then horizontally. Only masks
	/// matching a VHPattern become combines, so a run must pass through the item itself.
	/// </summary>
	public List<Combine> MoveFromUserCombine(Item stayItem, Item neighbor)
	{
		List<Combine> combines = new List<Combine>();
		List<Item> subCombines = new List<Item>();
		ItemType type;
		bool crossfound = false;
		
		Item[] StayOrNeighbors = {stayItem, neighbor};
		
		// The moved item is checked first and its partner second, so the partner's horizontal run
		// can also merge with the first item's combines as a cross.
		for(int i=0; i<2; i++){
			int col = StayOrNeighbors[i].Col;
			int row = StayOrNeighbors[i].Row;
			type    = StayOrNeighbors[i].itemType;
			
			int vPattern  = 0;
			int hPattern  = 0;
			Square square;
			
			// Bit j stands for row-2+j; a run at rows row-1..row+1 sets bits 1 to 3, giving 01110.
			for(int j=0; j<5; j++){ 
				square = GetSquare(row-2+j, col);
				
				if(square==null){
					continue;
				}
				if(square.CanMoveRemoveItem() && square.GetItem().itemType == type){
					vPattern |= 1 << j;
				}
			}
			// 11 *** 01 ***
			if(vPattern == System.Convert.ToInt32("11101",2)){
				vPattern &= System.Convert.ToInt32("11100",2);
			}else if(vPattern == System.Convert.ToInt32("10111",2)){
				vPattern &= System.Convert.ToInt32("00111",2);
			}
			
			// Every pattern sets bit 2 and is one unbroken run of three to five, so a mask without
			// the item's own square never matches.
			for(int j=0; j<VHPattern.Length; j++){
				if(System.Convert.ToInt32(VHPattern[j],2) == vPattern){
					// loop 5, checking combine items
					for(int k=0; k<5; k++){
						if((vPattern & (1 << k)) != 0){
							square = GetSquare(row-2+k, col);
							
							if(subCombines.Contains(square.GetItem()) == false){
								if(square.GetItem() is ItemNormal){
									ItemNormal item = (ItemNormal) square.GetItem();
									item.WillRemove = true;
								}								
								subCombines.Add(square.GetItem());
							}
						}
					}
					
					SetCombine(combines, subCombines, StayOrNeighbors[i].GetStaysquare(), false);
					subCombines.Clear();
					break;
				}
			}
			
			// Same window laid horizontally, with bit j for col-2+j.
			for(int j=0; j<5; j++){
				square= GetSquare(row , col-2+j);
				
				if(square==null){
					continue;
				}
				if(square.CanMoveRemoveItem() && square.GetItem().itemType == type){
					hPattern |= 1 << j;
				}
			}
			if(hPattern == System.Convert.ToInt32("11101",2)){
				hPattern &= System.Convert.ToInt32("11100",2);
			}else if(hPattern == System.Convert.ToInt32("10111",2)){
				hPattern &= System.Convert.ToInt32("00111",2);
			}
			
			// Any item already in an earlier combine marks the new combine as a cross, which
			// SetCombine merges with that earlier one.
			for(int j=0; j<VHPattern.Length; j++){
				if(System.Convert.ToInt32(VHPattern[j],2) == hPattern){
					// loop 5, checking combine items
					for(int k=0; k<5; k++){
						if((hPattern & (1 << k)) != 0){
							square = GetSquare(row, col-2+k);
							if(subCombines.Contains(square.GetItem()) == false){
								// cross check
								if(IsIncludeItem(combines, square.GetItem())){
									// The crossing item is still added below; SetCombine removes
									// it from the older combine before merging.
									crossfound = true;
								}
								
								if(square.GetItem() is ItemNormal){
									ItemNormal item = (ItemNormal) square.GetItem();
									item.WillRemove = true;
								}
								subCombines.Add(square.GetItem());
							}
						}
					}
					
					SetCombine(combines, subCombines, StayOrNeighbors[i].GetStaysquare(), crossfound);
					subCombines.Clear();
					crossfound = false;
					break;
				}
			}
			
		}
		
		return combines;
	}
	
	/// <summary>
	/// Builds one combine from subCombines, sets its type from the item count and, for crosses,
	/// takes in the items of the combine that holds setSquare's item.
	/// </summary>
	private void SetCombine(List<Combine> combines, List<Item> subCombines, Square setSquare, bool bCross)
	{
		//customcombine 생성, 
		Combine combine    = new Combine();
		combine.AddItems(subCombines);
		combine.square = setSquare;
		// Four items in one column become match4RL and four in one row become match4UD; three-item
		// sets keep whatever type a new Combine starts with.
		if(subCombines.Count == 4){
			if(subCombines[0].Col == subCombines[1].Col){
				combine.type = CombineType.match4RL;
			}else{
				combine.type = CombineType.match4UD;
			}
		}else if(subCombines.Count >= 5){
			//5개 한줄이거나 몇개 이상인 경우
			combine.type = CombineType.match5;
			// Runs of five or more return here, so they are never merged with a crossing run.
			combines.Add(combine);
			subCombines.Clear();
			return;
		}
		
		// A vertical run of 3 in col 4 over rows 2..4 and a horizontal run of 3 in row 4 over cols
		// 4..6 share square (4,4) and become one cross of 5 items.
		if(bCross){
			combine.type = CombineType.cross;
			
			//교차 아이템들이 조합에 포함되있나 확인해서 포함되있으면 조합을 삭제하고 교차조합은 crossitems로 채운다.
			for(int i=0; i<combines.Count; i++){
				List<Item> items = combines[i].GetItems();
				// If no earlier combine holds setSquare's item, the combine is still typed cross
				// but nothing is merged.
				if(items.Contains(setSquare.GetItem())){
					//아이템 리스트에 클릭된 아이템의 위치가 있으면 기존 라인을 cross용으로 수정시킨다.
					//목표설정 교차 내용으로 수정
					if(combines[i].type == CombineType.match5){
						combine.type = CombineType.match5;
					}
					// The shared item is already in the new combine, so it is taken out of the old
					// list before that list is added, leaving it in the combine once.
					items.Remove(setSquare.GetItem());
					combine.AddItems(items);
					combines.Remove(combines[i]);
					break;
				}
			}
		}
		combines.Add(combine);
		subCombines.Clear();
	}
	

	/// <summary>
	/// Linear scan over every combine's items.
	/// </summary>
	private bool IsIncludeItem(List<Combine> combines, Item item)
	{
		for(int i=0; i<combines.Count; i++){
			if(combines[i].GetItems().Contains(item)){
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Scans the whole board for runs of three or more, rows first, then columns. A column run that
	/// overlaps a row run becomes a cross centred on the shared square. Any result goes to
	/// RemoveCombines, which calls back here after the refill until nothing matches.
	/// </summary>
	public IEnumerator CheckCombine()
	{
		List<Combine> combines = new List<Combine>();
		List<Item> subCombines = new List<Item>();
		bool crossfound = false;
		Square square   = null;
		Square neighbor = null;
		Square crossSquare = null;
		
		// col stops at maxCol-3, so both neighbours checked below are on the board.
		for(int row=0; row< maxRow; row++){
			for(int col=0; col<maxCol-2; col++){
				square = GetSquare(row, col);
				// col = 0 이면 0과 1
				// col = 1 이면 1과 2
				int checkbit = 0;
				for(int i=0; i<2; i++){
					neighbor = GetSquare(row, col+1+i);
					if(square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem()){
						if(square.GetItem().itemType == neighbor.GetItem().itemType){
							checkbit |= 1 << i;
						}
					}
				}
				
				// Both following squares match; the run then extends right from col until the
				// first square that differs.
				if(checkbit == System.Convert.ToInt32("11",2)){
					for(int i=col; i<maxCol; i++){
						neighbor = GetSquare(row, i);
						if(square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem()
						   && square.GetItem().itemType == neighbor.GetItem().itemType) {
							if(neighbor.GetItem() is ItemNormal){
								ItemNormal item = (ItemNormal) neighbor.GetItem();
								item.WillRemove = true;
							}
							subCombines.Add(neighbor.GetItem());
						} else {
							break;
						}
					}
					// Setting col to the first square after the run (or past the right edge),
					// followed by the loop's col++, moves the next check past that square.
					col += subCombines.Count;
					// A row run's combine square is its leftmost square.
					SetCombine(combines, subCombines, square, false);
					subCombines.Clear();
				}
			}
		}
		
		// col row change
		for(int col=0; col< maxCol; col++){
			// Same scan down each column, starting from the bottom row.
			for(int row=0; row<maxRow-2; row++){
				square = GetSquare(row, col);
				// The combine square defaults to the run's lowest square and moves to the overlap
				// if one is found.
				crossSquare = square;
				int checkbit = 0;
				for(int i=0; i<2; i++){
					neighbor = GetSquare(row + 1 + i, col);
					if(square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem()){
						if(square.GetItem().itemType == neighbor.GetItem().itemType){
							checkbit |= 1 << i;
						}
					}
				}
				
				if(checkbit == System.Convert.ToInt32("11",2)){
					for(int i=row; i<maxRow; i++){
						neighbor = GetSquare(i, col);
						if(square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem()
						   && square.GetItem().itemType == neighbor.GetItem().itemType) {
							// cross check
							if(IsIncludeItem(combines, neighbor.GetItem())){
								// The overlap with a row run found earlier; SetCombine merges that
								// row run into this one.
								crossSquare = neighbor;
								crossfound = true;
							}
							
							if(neighbor.GetItem() is ItemNormal){
								ItemNormal item = (ItemNormal) neighbor.GetItem();
								item.WillRemove = true;
							}
							subCombines.Add(neighbor.GetItem());
						} else {
							break;
						}
					}
					row += subCombines.Count;
					SetCombine(combines, subCombines, crossSquare, crossfound);
					subCombines.Clear();
					crossfound = false;
				}
			}
		}

		// Nothing found ends the cascade, since RemoveCombines is what calls back here.
		if(combines.Count > 0){
			yield return StartCoroutine(RemoveCombines(combines));
		}
	}
	
	/// <summary>
	/// Starts the bonus sequence and returns at once.
	/// </summary>
	public void BonusProcess(Vector3 vector)
	{
		StartCoroutine(OnBonusProcess(vector));
	}
	
	/// <summary>
	/// One copy of the border particle at the given x and y, placed at z -2 under the happytime
	/// parent.
	/// </summary>
	private void CreateHappyBack(Vector3 vector)
	{
		float size = 1.0f;
		float imageSize = 1.0f;
		
		GameObject item = Instantiate(GamePlay.Instance.particleList[7]) as GameObject;
		item.SetActive(true);
		item.transform.SetParent(GamePlay.Instance.prefab_happytime);
		item.transform.localPosition = new Vector3(vector.x, vector.y, -2);
		item.transform.localScale = new Vector3(size, imageSize, 1);
	}
	
	/// <summary>
	/// The end-of-level bonus. While playing, outside ME mode, it outlines the board and waits 2
	/// seconds. It then turns up to three leftover moves into line blasts on random squares and
	/// clears every affected row and column as one combine.
	/// </summary>
	private IEnumerator OnBonusProcess(Vector3 vector) 
	{
		// The outline and its 2-second pause are skipped outside the Playing state or in ME mode,
		// but the blasts still run.
		if(GamePlay.isMEMode == false && GamePlay.Instance.currentState == GameState.Playing){
			float distance = GamePlay.Instance.SQUARE_WIDTH/2;			
			
			for(int row=0; row < maxRow; row++){
				for(int col=0; col < maxCol; col++){
					Square target = null;
					Square square = null;
					
					square = GetSquare(row, col);
					if(square.squareType == SquareType.none) continue;
					
					// Each edge facing off-board or an empty cell gets a border piece half a
					// square outside that edge.
					target = GetSquare(row,col-1);
					if(target==null || target!=null && target.squareType == SquareType.none){
						CreateHappyBack(square.Position+new Vector3(-distance,0, -2));
					}
					target = GetSquare(row,col+1);
					if(target==null || target!=null && target.squareType == SquareType.none){
						CreateHappyBack(square.Position+new Vector3(distance,0, -2));
					}
					target = GetSquare(row-1,col);
					if(target==null || target!=null && target.squareType == SquareType.none){
						CreateHappyBack(square.Position+new Vector3(0,-distance, -2));
					}
					target = GetSquare(row+1,col);
					if(target==null ||(target!=null && target.squareType == SquareType.none)){
						CreateHappyBack(square.Position+new Vector3(0,distance, -2));
					}
				}
			}
			Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 2);
			Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 1);            
			GamePlay.Instance.ShowCombo(ComboType.Happytime);			
			yield return new WaitForSeconds(2.0f);
		}
		
		List<Square> bonusList = new List<Square>();
		int remainMoves = GamePlay.Instance.LimitMoves;
		// Caps the random tries at one per cell, so a board with few movable items still ends the
		// loop.
		int limitloop = maxCol * maxRow;
		// Picks at most three squares but no more than the moves left: 5 moves give 3, 2 give 2,
		// and 0 skips the loop.
		int checkMove = remainMoves > 2 ? 3 : remainMoves;
		while(checkMove > 0){
			limitloop--;
			if(limitloop < 0) break;
			
			int row = 0;
			int col = 0;
			
			row = Random.Range(0, maxRow);
			col = Random.Range(0, maxCol);
			
			Square square = GetSquare(row, col);
			if(square.CanMoveItemOut()){
				if(bonusList.Contains(square) == false){
					bonusList.Add(square);
					checkMove--;
				}
			}			
		}
		
		List<GameObject> effects = new List<GameObject>();
		for(int i=0; i<bonusList.Count; i++){
			
			GameObject obj = Instantiate(GamePlay.Instance.particleList[8]) as GameObject;
			obj.SetActive(true);
			effects.Add(obj);
			obj.transform.SetParent(GamePlay.Instance.prefab_happytime);
			// The world position comes from the caller's vector; the local z is then set to -2 so
			// the particle draws in front.
			obj.transform.position = new Vector3(vector.x, vector.y, -1);
			obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, -2);
			obj.transform.localScale = new Vector3(0.392f, 0.392f, 1);
			
			// X and Y tween separately with different eases, so the particle travels along a
			// curve.
			obj.transform.DOLocalMoveX(bonusList[i].Position.x, GamePlay.Instance.BonusAnimationTime).SetEase(Ease.InQuint);
			obj.transform.DOLocalMoveY(bonusList[i].Position.y, GamePlay.Instance.BonusAnimationTime).SetEase(Ease.InBack);
			GamePlay.Instance.LimitMoves--;
			UIManager.Instance.SetLimitMoveText(GamePlay.Instance.LimitMoves);
			Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 4);
			yield return new WaitForSeconds(GamePlay.Instance.BonusAnimationTime);
		}
		
		for(int i=0; i<effects.Count; i++){
			GameObject.Destroy(effects[i]);
		}
		effects.Clear();
		
		List<Combine> combines = new List<Combine>();
		List<Item> subCombines = new List<Item>();
		
		// For each bonus square, every normal item in its column and row that is not already
		// flagged is flagged and collected, so crossings between bonus lines are collected once.
		for(int i=0; i<bonusList.Count; i++){
			Square target = null;
			// This loop variable steps through the rows of the bonus square's column.
			for(int col=0; col < maxRow; col++){
				target = GetSquare(col, bonusList[i].Col);
				if(target.CanMoveRemoveItem()){
					if(target.GetItem() is ItemNormal){
						ItemNormal item = (ItemNormal) target.GetItem();
						if(item.WillRemove == false){
							item.WillRemove = true;
							subCombines.Add(target.GetItem());
						}
					}
				}
			}
			
			for(int col=0; col < maxCol; col++){
				target = GetSquare(bonusList[i].Row, col);
				if(target.CanMoveRemoveItem()){
					if(target.GetItem() is ItemNormal){
						ItemNormal item = (ItemNormal) target.GetItem();
						if(item.WillRemove == false){
							item.WillRemove = true;
							subCombines.Add(target.GetItem());
						}
					}
				}
			}
			
			MissionManager.Instance.AddScore(GamePlay.Instance.bonusScoreCrossPuzzle, MissionType.score);
			
			// Effects 3, 4 and 5 serve the up to three bonus squares.
			GameObject effect = GamePlay.Instance.particleList[3+i];
			effect.transform.localPosition = new Vector3(bonusList[i].Position.x, bonusList[i].Position.y, effect.transform.localPosition.z);
			effect.SetActive(true);
			effects.Add(effect);
		}
		
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 1);
		yield return new WaitForSeconds(GamePlay.Instance.EffectLineTime);
		for(int i=0;i<effects.Count;i++){
			effects[i].SetActive (false);
		}
		// The bonus lines are cleared as a single combine of unset type, followed by the refill
		// cascade and CombineCheckDone.
		Combine combine = new Combine();
		combine.AddItems(subCombines);
		combines.Add(combine);
		yield return StartCoroutine(RemoveCombines(combines));
		yield return StartCoroutine(CombineCheckDone());
	}
	
	
	/// <summary>
	/// A point survives only the turn in which it was set: items updated this turn lose the flag,
	/// and every other normal item has its point reset to 0.
	/// </summary>
	private void ResetItemPointNoUpdated()
	{
		Square square = null;
		
		for(int row=0; row< maxRow; row++){
			for(int col=0; col<maxCol; col++){
				square = GetSquare(row, col);
				if(square.CanMoveItemOut()){
					if(square.GetItem() is ItemNormal){
						ItemNormal normalItem = (ItemNormal) square.GetItem();
						if(normalItem.Updated){
							normalItem.Updated = false;
						}else{
							normalItem.Point = 0;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Handles the combines from the front of the list. Each type adds neighbour or line points and
	/// score and may play an effect, then its items are destroyed and it leaves the list. Effects
	/// can drop other combines from the list while this runs.
	/// </summary>
	private IEnumerator OccurePoint(List<Combine> combines, bool bOnlySelf = false)
	{
		for(; combines.Count != 0;){
			// Always reads the current first element, since OnEffect5Show can remove entries from
			// the list.
			Combine combine = combines[0];
			
			if(combine == null) {
				continue;
			} else if(combine.type == CombineType.match3){
				IncreasePointNeighbors(combine, 1);
				MissionManager.Instance.AddScore(GamePlay.Instance.bonusScore3Puzzle, MissionType.score);
			} else if(combine.type == CombineType.match4RL || combine.type == CombineType.match4UD){
				//가로 또는 세로
				Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);        
				int direction = 0;
				if(combine.type == CombineType.match4RL){
					direction = 1;
				}else{
					direction = 0;
				}
				// match4RL uses direction 1, which points the column and the matching effect;
				// match4UD uses the row.
				yield return StartCoroutine(OnEffectShowLine(combine.square.Position, GamePlay.Instance.ItemRemoveAnimationTime, direction, 3));
				//한 콤바인에서 처리가 되는 동안 각각의 콤바인 연산이 처리
				IncreasePointNeighbors(combine, 1);
				IncreasePointLine(combine, direction, 2);
				MissionManager.Instance.AddScore(GamePlay.Instance.bonusScore4Puzzle, MissionType.score);
			} else if(combine.type == CombineType.match5){
				Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);        
				// Pulls every item of the run's type on the board into this combine before it is
				// destroyed.
				yield return StartCoroutine(OnEffect5Show(combines, combine));
				MissionManager.Instance.AddScore(GamePlay.Instance.bonusScore5Puzzle, MissionType.score);
			} else if(combine.type == CombineType.cross){
				Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);        
				yield return StartCoroutine(OnEffectCrossShow(combine.square));
				IncreasePointLine(combine, 0, 2);
				IncreasePointLine(combine, 1, 2);
				IncreasePointNeighbors(combine, 1);
				MissionManager.Instance.AddScore(GamePlay.Instance.bonusScoreCrossPuzzle, MissionType.score);				
			}
			
			// bOnlySelf comes from RemoveCombines and is set by boosters.
			yield return StartCoroutine(combine.DestoryAnimation(bOnlySelf));
			combines.Remove(combine);
		}
	}
	
	/// <summary>
	/// Shows line particle 2 for direction 1 and particle 1 otherwise, at the combine square, for
	/// Effect5AnimationGapTime.
	/// </summary>
	private IEnumerator OnEffectShowLine(Vector3 vector, float time, int direction, int effect)
	{
		GameObject item = GamePlay.Instance.particleList[(direction == 1 ? 2 : 1)];
		item.transform.localPosition = new Vector3(vector.x, vector.y, item.transform.localPosition.z);
		item.SetActive(true);

		yield return new WaitForSeconds(GamePlay.Instance.Effect5AnimationGapTime);
		item.SetActive(false);
	}
	
	private IEnumerator OnEffectCrossShow(Square square)
	{
		GameObject item = GamePlay.Instance.particleList[3];
		item.transform.localPosition = new Vector3(square.PositionX, square.PositionY, item.transform.localPosition.z);
		item.SetActive(true);

		yield return new WaitForSeconds(GamePlay.Instance.Effect5AnimationGapTime);
		item.SetActive(false);
	}
	
	/// <summary>
	/// Adds every movable item of the combine's type to the combine. An item already flagged has
	/// its other combines removed from the list, and other items get their point reset to 0.
	/// </summary>
	private IEnumerator OnEffect5Show(List<Combine> combines, Combine combine)
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 0);        
		
		List<Item> items = new List<Item>();
		ItemType type = combine.GetItems()[0].itemType;
		for(int row=0; row < maxRow; row++){
			for(int col=0; col < maxCol; col++){
				Square target = GetSquare(row, col);
				// The first item's type stands for the whole run.
				if(target.CanMoveItemOut() && target.GetItem().itemType == type){
					if(target.GetItem() is ItemNormal){
						ItemNormal item = (ItemNormal) target.GetItem();
						// The combine's own items are flagged, so this combine can drop out of the
						// list too; the later Remove in OccurePoint then finds nothing.
						if(item.WillRemove ){
							RemoveItemInList(combines,target.GetItem());
						} else{
							item.Point = 0;
						}
						item.WillRemove = true;
					}
					
					combine.AddItem(target.GetItem());
					items.Add(target.GetItem());
				}
			}
		}
		
		GameObject effect = GamePlay.Instance.particleList[6];
		effect.transform.localPosition = new Vector3(combine.square.PositionX, combine.square.PositionY, effect.transform.localPosition.z);
		effect.SetActive(true);

		yield return new WaitForSeconds(GamePlay.Instance.Effect5AnimationGapTime);
		effect.SetActive(false);
	}
	
	/// <summary>
	/// Matches are gathered first and removed afterwards, so the list is not changed while it is
	/// being read.
	/// </summary>
	private void RemoveItemInList(List<Combine> combines, Item item)
	{
		List<Combine> removeCombines = new List<Combine>();
		
		//아이템 리스트에서 찾는다, 조합을 순회하면서 찾는다.
		//교차의 한쪽부분만 지운다.아이템이 다른 콤보에 잇으면 제거하는 명령
		for (int i=0; i<combines.Count; i++){
			if (combines[i].GetItems().Contains(item)){
				removeCombines.Add(combines[i]);
			}
		}
		
		for (int i=0; i<removeCombines.Count; i++){
			combines.Remove(removeCombines[i]);
		}
	}
	//delete아이템을 제외한 아이템 개수 증가
	private void IncreasePointLine(Combine combine, int direction, int point)
	{
		// direction 0 walks the combine square's row and any other value its column, skipping the
		// combine's own items.
		List<Item> subCombines = combine.GetItems();
		
		if (direction == 0) {
			for (int i=0; i<maxCol; i++) {
				Square target = GetSquare (combine.square.Row, i);
				if (subCombines.Contains (target.GetItem ()) ==false) {
					SetProbablityPoint (target.GetItem(), point);
				}
			}
		} else {
			for (int i=0; i<maxRow; i++) {
				Square target = GetSquare (i, combine.square.Col);
				if (subCombines.Contains (target.GetItem ()) ==false) {
					SetProbablityPoint (target.GetItem(), point);
				}
			}
		}
	}
	
	/// <summary>
	/// Gives a normal item a chance to gain points; an item with no square still gets the roll.
	/// </summary>
	private void SetProbablityPoint(Item itemArg, int point)
	{
		if (itemArg == null){
			return;
		}
		
		int probability = 0;
		
		// Items on squares they cannot leave get nothing.
		if(itemArg.GetStaysquare() != null && !itemArg.GetStaysquare().CanMoveItemOut()) {
			return;
		}
		// Dividing 0..9999 by 100 gives an integer in 0..99, so a neighborPointProbability of 40
		// means a 40 percent chance.
		probability = Random.Range(0, 10000) / 100;
		
		if(probability < GamePlay.Instance.neighborPointProbability){
			if(itemArg is ItemNormal){
				ItemNormal item = (ItemNormal) itemArg;
				// Points add up within one turn; the first hit of a turn replaces any earlier
				// value and marks the item as updated.
				if(item.Updated){
					item.Point += point;
				}else{
					item.Point = point;
					item.Updated = true;
				}
				item.GetPointAnimation();
			}
		}
		
	}
	
	/// <summary>
	/// Each combine item rolls separately for each of its neighbours that is movable and outside
	/// the combine, so a neighbour next to two combine items gets two chances.
	/// </summary>
	private void IncreasePointNeighbors(Combine combine, int point)
	{
		List<Item> neighborItemList = new List<Item>();
		List<Square> neighborList   = null;
		//개의 아이템에 대해 수리공업반경 points++ 증가
		List<Item> subCombines = combine.GetItems();
		
		for(int i=0; i<subCombines.Count; i++){
			if(subCombines[i].GetStaysquare() != null){
				neighborList = subCombines[i].GetStaysquare().GetNeighbors();
				for(int j=0; j<neighborList.Count; j++){
					//이웃타일이 나를 포함해서 조합할것이라구하면 안만든다.
					if( combine.GetItems().Contains(neighborList[j].GetItem()) == false
					   && neighborList[j].CanMoveItemOut() ){
						//조합에 포함된 타일이 아니고 유효한 타일이 라면 아이템 list에 포함 시킨다.
						neighborItemList.Add( neighborList[j].GetItem() );
					}
				}
				
				if(neighborItemList.Count != 0){
					for(int j=0; j<neighborItemList.Count; j++){
						SetProbablityPoint(neighborItemList[j], point);
					}
				}
				
				neighborItemList.Clear();
			}
		}
	}
	
	
	/// <summary>
	/// One removal pass. It counts an explosion, clears the hint, scores and destroys, refills, and
	/// checks for new runs, which can recurse back here. Weights are rebuilt after the deepest pass
	/// returns.
	/// </summary>
	public IEnumerator RemoveCombines(List<Combine> combines, bool bOnlySelf = false)
	{
		GamePlay.Instance.explosionCount++;
		GamePlay.Instance.UnHint();
		
		yield return StartCoroutine(OccurePoint(combines, bOnlySelf));
		yield return StartCoroutine(SmoothIn());
		// Runs made by the refill are handled inside this call, so the caller resumes only on a
		// settled board.
		yield return StartCoroutine(CheckCombine());
		ResettingCommonPuzzlesProbability();
	}
	
	/// <summary>
	/// Event processing runs only while still Playing; point reset and the win check run in every
	/// case.
	/// </summary>
	public IEnumerator CombineCheckDone()
	{
		RiverLogger.Log("CombineCheckDone::"+GamePlay.Instance.currentState);
		if(GamePlay.Instance.currentState == GameState.Playing){
			yield return StartCoroutine(GamePlay.Instance.eventManager.EventProcess());
		}
		ResetItemPointNoUpdated();
		GamePlay.Instance.CheckWin();
	}
	
	/// <summary>
	/// Refills column by column from the bottom. Each square that can take an item asks
	/// SearchCanMoveBlockUp for a source: the square itself means a new item falls from 300 above,
	/// and any other square gives up its item.
	/// </summary>
	public IEnumerator SmoothIn()
	{
		List<Vector3> path = new List<Vector3>();
		bool bDelay = false;
		
		for(int col=0;col<maxCol;col++){
			int headCol = col;
			Square head = null;
			Square target = null;
			
			for(int row = 0; row < maxRow; row++){
				Square square = GetSquare(row,col);
				
				// Inner loop walks up from this row, filling each square that still needs an item
				// until a search finds no source.
				if(square.CanMoveItemIn()){
					for(int k=row; k<maxRow; k++){
						head = GetSquare(k, headCol);
						
						if(head.CanMoveItemIn()==false){
							continue;	
						}
						path.Clear();
						// path is cleared first so each search returns only its own drop route.
						target = head.SearchCanMoveBlockUp(path);
						
						if(target!=null){
							//안움직였었음
							if(target == head){		// 맨위로 생성된 아이템
								GenItem(target, true, 300).DropIn(target, path);
							}
							else{
								target.GetItem().DropIn(head, path); 
								target.SetItem(null);	// clear
							}
							bDelay = true;
							
							// After a diagonal drop, headCol shifts one step toward the source
							// column so the next fill follows it. It is reset after each row.
							target = head.CanSearchDirection();
							if(target != null){
								//? 뭔가 headCol를 증가 시키면서 찾는 것 같은데
								if(headCol > target.Col){
									headCol--;
								}else if(headCol < target.Col){
									headCol++;
								}
							}
						}
						else{
							break;	
						}
					}
					// A short pause after each filled square makes the drops cascade visually.
					yield return new WaitForSeconds(GamePlay.Instance.SmoothMovingGapTime);
				}
				headCol = col;
			}
		}
		
		// Waits for the drops to land only if something moved, so CheckCombine sees the final
		// board.
		if(bDelay) yield return new WaitForSeconds(GamePlay.Instance.ItemDropSpeed);
	}
	
	//직선 탐색 전반
	public List<Item> FindNextMove(bool bAllReturn)
	{		
		// Finds possible moves for the hint. Each pair of same-type items, either side by side or
		// one cell apart, is passed to ScreeningNextMove, which looks for a third item one swap
		// away.
		List<Combine> combines     = new List<Combine>();
		List<Item>    nextMoveList = new List<Item>();
		Square square   = null;
		Square neighbor = null;
		
		for(int row=0; row<maxRow; row++){
			for(int col=0; col<maxCol-1; col++){
				square = GetSquare(row, col);
				
				if(square.CanMoveRemoveItem() == false){
					continue;
				}
				// Bit 2 stands for this square, bit 1 for the next square and bit 0 for the one
				// after; bit 3 stays clear.
				int checkbit = 4;
				for(int j=0; j<2; j++){
					neighbor = GetSquare(row, col + 1 + (j));
					if(neighbor == null){
						break;
					}
					if(square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem()){
						if(square.GetItem().itemType == neighbor.GetItem().itemType){
							checkbit |= 1 << (1-j);
						}
					}
				}
				// 0110 is an adjacent pair with a mismatch after it and 0101 is a same-type pair
				// with a gap between; 0111, a run already made, is not taken.
				if(checkbit == System.Convert.ToInt32("0110",2) || checkbit == System.Convert.ToInt32("0101",2)){
					ScreeningNextMove(checkbit, combines, nextMoveList, square, 0);
					// The partner of an adjacent pair is skipped as a starting square.
					if(checkbit == System.Convert.ToInt32("0110",2)){
						col++;
					}
				}
			}
		}
		
		// Same pair search up each column.
		for(int col=0; col<maxCol; col++){
			for(int row=0; row<maxRow-1; row++){
				square = GetSquare(row, col);
				
				if(square.CanMoveRemoveItem() == false){
					continue;
				}
				int checkbit = 4;
				for(int j=0; j<2; j++){
					neighbor = GetSquare(row + 1 + (j), col);
					
					if(neighbor == null){
						break;
					}
					if(square.CanMoveRemoveItem() && neighbor.CanMoveRemoveItem()){
						if(square.GetItem().itemType == neighbor.GetItem().itemType){
							checkbit |= 1 << (1-j);
						}
					}
				}
				if(checkbit == System.Convert.ToInt32("0110",2) || checkbit == System.Convert.ToInt32("0101",2)){
					ScreeningNextMove(checkbit, combines, nextMoveList, square, 1);
					if(checkbit == System.Convert.ToInt32("0110",2)){
						row++;
					}
				}
			}
		}
		
		// With bAllReturn every distinct item from all found moves is returned, otherwise the
		// items of one random move.
		if(combines.Count != 0){
			if(bAllReturn){
				List<Item> allItems = new List<Item>();
				foreach(Combine combine in combines){
					foreach(Item item in combine.GetItems()){
						if(allItems.Contains(item) == false){
							allItems.Add(item);
						}
					}
				}
				return allItems;
			}
			
			int randomValue = Random.Range(0, combines.Count);
			return combines[randomValue].GetItems();
		}
		// ScreeningNextMove clears this list each time, so the result is empty when no move was
		// found.
		return nextMoveList;
	}
	
	/// <summary>
	/// For a pair found by FindNextMove, looks at the open cells beside the pair and checks their
	/// neighbours for the same type. The first one found completes a three-item move, which is
	/// stored as a combine.
	/// </summary>
	private void ScreeningNextMove(int checkbit, List<Combine> combines, List<Item> nextmovelist, Square square, int direction)
	{
		//스위치->셔플 _ 최후의 수단을 위한 좌표 생성 시작점
		if(square == null){
			return;
		}
		
		int row, col, startindex = 0;
		Square neighbor = null;
		ItemType itemType;
		bool subfound = false;
		
		row = square.Row;
		col = square.Col;
		itemType = square.GetItem().itemType;
		
		// startindex 0 tries both open ends of an adjacent pair; 1 tries only the gap of a split
		// pair.
		if(checkbit == System.Convert.ToInt32("0110",2)){
			startindex = 0; //0110
		} else {
			startindex = 1; //0101
		}
		
		// direction 0 lays offsets along the row and any other value up the column.
		if(direction == 0){
			// horizental
			neighbor = GetSquare(row, col + 1 + startindex);
		}else{
			// vertical
			neighbor = GetSquare(row + 1 + startindex, col);
		}
		
		nextmovelist.Add(square.GetItem());
		nextmovelist.Add(neighbor.GetItem());
		
		// Offsets -1, 0, +1 and +2 map to checkbit bits 3 to 0; a clear bit is an open cell. For
		// 0110 that is the cells before and after the pair, and for 0101 the gap.
		for(int i=startindex; i<4; i++){
			Square target = null;
			if(direction == 0){
				target = GetSquare(row, col - 1 + i);
			}else{
				target = GetSquare(row - 1 + i, col);
			}
			
			// Reds at cols 3 and 4 with a red above col 5 give target col 5, whose upper neighbour
			// completes the move.
			if((checkbit & 1<<(3-i)) == 0 && target != null && target.CanMoveItemOut()){
				//이탈된 나의 위치를 체크
				List<Square> neighbors = target.GetNeighbors();
				Square neighborSq = null;
				for(int j=0; j<neighbors.Count; j++){
					neighborSq = neighbors[j];
					
					if(neighborSq == square || neighborSq == neighbor || neighborSq.CanMoveItemOut() == false){
						continue;	
					}
					if(neighborSq.GetItem()!= null && neighborSq.GetItem().itemType == itemType){
						nextmovelist.Add(neighborSq.GetItem());
						subfound = true;
						break;	//이번 루틴 종료
					}
				}
				
				if(subfound){
					break;
				}
			}
		}
		
		//3개가 넘는 콤보를 찾음으로써 셔플 종료를 준비함
		if(nextmovelist.Count >= 3){
			// Only a pair with a third item becomes a combine.
			Combine combine = new Combine();
			combine.AddItems(nextmovelist);
			combines.Add(combine);
		}
		
		// Cleared so the caller's shared list is empty again for the next pair.
		nextmovelist.Clear();
	}
	
	
	//스테이지 클리어시, 처리
	public void RemoveMap()
	{
		// Removes every square's objects and empties the list; GetSquare cannot be used again
		// until LoadMap rebuilds it.
		for(int i=0;i<squares.Count;i++){
			squares[i].RemoveAllObjects();
		}
		squares.Clear();
	}
	
	/// <summary>
	/// Picks a swap among the hinted items using MadeCrossCheck's result, favouring obstacle and
	/// five-matches, crosses when more than one move is left, open missions, then lower rows. It
	/// then swaps the chosen pair.
	/// </summary>
	public void GetAutoMoveItem(List<Item> findNextMove) {
		Item selectedItem = null;
		Item nextMoveItem = null;
		Mission subMission = null;
		CombineType subCombineType = CombineType.none;
		
		Item item = null;
		
		for(int i=0;i<findNextMove.Count;i++){
			item = findNextMove[i];
			
			if(!item.GetStaysquare().CanMoveItemOut()){
				continue;
			}
			
			// The mission for an item type is itemType + 1, the inverse of InitItemProbability's
			// mapping.
			Mission enableMission = MissionManager.Instance.GetMission((MissionType)(item.itemType + 1));
			
			List<Square> neighbors = item.GetStaysquare().GetNeighbors();
			bool Breakflag = false;
			
			for(int j=0;j<neighbors.Count;j++){
				Square square = neighbors[j];
				
				if(square.CanMoveItemOut()==false){
					continue;
				}
				
				if (square.GetItem ().itemType != item.itemType) {
					
					// Tests what swapping into this differently typed neighbour would form.
					CombineType combineType = MadeCrossCheck(item.GetStaysquare(), square);
					switch(combineType){
						case CombineType.none:
							continue;
						// These results take the pick and stop the neighbour loop for this item,
						// but later hinted items can still replace it.
						case CombineType.matchfrozn:
						case CombineType.matchcrocodile:
						case CombineType.match5:
							Breakflag = true;
							break;
						// matchlava matches no case, so it goes straight to being taken as the
						// pick without stopping.
						case CombineType.match3:
						case CombineType.match4RL:
						case CombineType.match4UD:
						case CombineType.cross:
							// Ordinary matches do not replace a pick whose CombineType sorts after
							// cross.
							if(subCombineType > CombineType.cross)
							{
								continue;
							}
							// A cross is taken and stops the scan only while more than one move is
							// left.
							if(combineType == CombineType.cross && LevelData.limitMoves >1)
							{
								Breakflag = true;
								break;
							}
							else{
								// A match on a type with an unfinished mission wins unless an
								// earlier mission pick sits on a lower row.
								if(enableMission != null && !(MissionManager.Instance.GetSuccess (enableMission.missionType)))
								{
									if(subMission != null && nextMoveItem != null && nextMoveItem.Row < square.Row){
										continue;
									}
									subMission = enableMission;
									break;
								}
								else{
									// Without an open mission, a match never replaces a mission
									// pick or a pick on a lower row.
									if(subMission != null)
									{
										continue;
									}	
									if( nextMoveItem != null && nextMoveItem.Row < square.Row)
									{
										continue;
									}
									break;
								}
							}
					}
	
					
					// Records the pair; later candidates are compared against these values.
					nextMoveItem = square.GetItem();
					selectedItem = item;
					subCombineType = combineType;
					
					if(Breakflag){
						break;	
					}
				}
			}
		}
		
		if(selectedItem == null || nextMoveItem == null){
			return;
		}
		
		// The chosen item is treated as a normal item for the swap.
		ItemNormal itemNormal = (ItemNormal) selectedItem;
		itemNormal.Swap (nextMoveItem.GetStaysquare());
	}
	
	/// <summary>
	/// Predicts what moving origin's item into target would form. Each 5-bit mask has bit 4-i for
	/// offset i-2 around target and leaves out origin, whose item moves away. An obstacle found
	/// along a matched run overrides the plain match type.
	/// </summary>
	private CombineType MadeCrossCheck(Square origin, Square target){
		
		CombineType combindType = CombineType.none;
		Square square = null;
		
		int checkBitCol = 0;
		int checkBitRow = 0;
		// Origin at col 4 moving to col 5 with reds at cols 6 and 7 gives bits 1 and 0; the centre
		// bit added below makes 00111, a match3.
		for(int i=0;i<5;i++){
			square = GetSquare(target.Row ,target.Col + i - 2);
			
			if(square != null && square.CanMoveRemoveItem() && target!=null && target.CanMoveItemOut() && square!=origin){
				if(square.GetItem().itemType == origin.GetItem().itemType){
					checkBitRow |= 1 << (4-i);
				}
			}
			
			square = GetSquare(target.Row + i - 2, target.Col);
			
			if(square != null && square.CanMoveRemoveItem() && target!=null && target.CanMoveItemOut() && square!=origin){
				if(square.GetItem().itemType == origin.GetItem().itemType){
					checkBitCol|= 1 << (4-i);
				}
			}
		}
		
		//5매치 || 8for문는고려 안되는 예외처리
		checkBitRow |= 1<<2;
		// The moved item always fills the centre, so bit 2 is forced on for both masks.
		checkBitCol |= 1<<2;
		
		// A single match across a gap is dropped, keeping only the three-run that includes the
		// centre.
		if(checkBitRow == System.Convert.ToInt32("11101",2))
		{
			checkBitRow &= System.Convert.ToInt32("11100",2);
		}
		else if(checkBitRow == System.Convert.ToInt32("10111",2))
		{
			checkBitRow &= System.Convert.ToInt32("00111",2);
		}
		if(checkBitCol == System.Convert.ToInt32("11101",2))
		{
			checkBitCol &= System.Convert.ToInt32("11100",2);
		}
		else if(checkBitCol == System.Convert.ToInt32("10111",2))
		{
			checkBitCol &= System.Convert.ToInt32("00111",2);
		}
		
		// A five-run returns at once; any other unmatched mask is zeroed so the obstacle scan
		// skips that direction.
		if(checkBitRow == System.Convert.ToInt32("11111",2))
		{
			return CombineType.match5;
		}
		else if(checkBitRow == System.Convert.ToInt32("01111",2) || checkBitRow == System.Convert.ToInt32("11110",2)
		        || checkBitRow == System.Convert.ToInt32("10111",2))
		{
			combindType = CombineType.match4RL;
		}
		else if(checkBitRow == System.Convert.ToInt32("11100",2) || checkBitRow == System.Convert.ToInt32("01110",2)
		        || checkBitRow == System.Convert.ToInt32("00111",2))
		{
			combindType = CombineType.match3;
		}
		else
		{
			checkBitRow = 0;
		}
		
		
		if(checkBitCol == System.Convert.ToInt32("11111",2))
		{
			return CombineType.match5;
		}
		else if(checkBitCol == System.Convert.ToInt32("01111",2) || checkBitCol == System.Convert.ToInt32("11110",2)
		        || checkBitCol == System.Convert.ToInt32("10111",2))
		{
			// A column match on top of a row match becomes a cross; a lone column four-run is
			// still typed match4RL.
			if(combindType == CombineType.match3 || combindType == CombineType.match4RL)
			{
				combindType = CombineType.cross;
			}
			else{
				combindType = CombineType.match4RL;
			}
		}
		else if(checkBitCol == System.Convert.ToInt32("11100",2) || checkBitCol == System.Convert.ToInt32("01110",2) ||checkBitCol == System.Convert.ToInt32("00111",2))
		{
			if(combindType == CombineType.match3 || combindType == CombineType.match4RL)
			{
				combindType = CombineType.cross;
			}
			else{
				combindType = CombineType.match3;
			}
		}else{
			checkBitCol = 0;
		}
		
		// Each square of a matched run marks frozen, and its neighbours mark crocodile or lava;
		// later hits overwrite earlier ones, so the last square checked decides.
		switch(combindType){
			case CombineType.match3:
			case CombineType.match4RL:
			case CombineType.match4UD:
			case CombineType.cross:
				for(int i=0;i<5;i++)
				{
					if((checkBitRow & 1<< (4-i)) != 0){
						square = GetSquare(target.Row, target.Col + i -2);
						
						if(square!=null){
							if(square.squareType==SquareType.frozen){
								combindType = CombineType.matchfrozn;
							}
							List<Square> squares = square.GetNeighbors();
							foreach(Square s in squares){
								if(s.GetItem()!=null){
									if(s.GetItem().itemType == ItemType.crocodile)
									{
										combindType = CombineType.matchcrocodile;
									}
									else if(s.GetItem().itemType == ItemType.lava)
									{
										combindType = CombineType.matchlava;
									}
								}
							}
						}
					}
					
					if((checkBitCol & 1<<(4-i)) != 0){
						square = GetSquare(target.Row + i -2, target.Col);
						
						if(square!=null){
							if (square.squareType == SquareType.frozen){
								combindType = CombineType.matchfrozn;
							}
							List<Square> squares = square.GetNeighbors();
							foreach(Square s in squares){
								if(s.GetItem()!=null){
									if(s.GetItem().itemType == ItemType.crocodile)
									{
										combindType = CombineType.matchcrocodile;
									}
									else if(s.GetItem().itemType == ItemType.lava)
									{
										combindType = CombineType.matchlava;
									}
								}
							}
						}
					}
				}
				break;
		}
		return combindType;
	}
}
