/*
 * Tracks per-type progress counts for tiered achievements, reports newly crossed tiers to Unity's
 * Social API, and pays jewel rewards as tiers are claimed. The constructor fixes the tier tables.
 * Init must then rebuild the per-type keepers from saved JSON before other calls, because most
 * methods index the keeper dictionary directly. RegisterEvent and RegisterEventAdd move a count
 * forward, and ClaimAchievements advances the claimed tier one step at a time. AchivementsToString
 * writes the keepers back in the same JSON shape that Init reads, and the string overloads map
 * names to AchievementType, falling back to none.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Facebook.MiniJSON;

/// <summary>
/// One tier of an achievement type; the tables below list each type's tiers in rising countToUnlock
/// order, and Jewels is the reward paid when the tier is claimed.
/// </summary>
public class Achievement
{
	public int countToUnlock {get; set;}
	public string Message {get; set;}
	public string achID {get; set;}
	public int Jewels {get; set;}
}

/// <summary>
/// Saved progress for one type: count is the running total, capped at 99999 by RegisterEvent, and
/// unlockGrade is the index of the next unclaimed tier, equal to the tier count once every tier is
/// claimed.
/// </summary>
public class AchievementKeeper
{
	public int count {get; set;}
	public int unlockGrade;
}

public class AchievementsManager : Singleton<AchievementsManager>
{	
	private readonly int maxCount;
	
	/// <summary>
	/// Fixed tier tables built in the constructor; only the five types added there have entries.
	/// </summary>
	private Dictionary<AchievementType, List<Achievement>> _achievements;

	/// <summary>
	/// Empty until Init runs, which fills it with one keeper per type it walks.
	/// </summary>
	private Dictionary<AchievementType, AchievementKeeper> _achievementKeeper;

	static private Action<bool> _OnAchievementMessageCallback;
	
	public AchievementsManager()
	{
		maxCount = 99999;
		//init _achievements
		Dictionary<AchievementType, List<Achievement>> tempAchievements = new Dictionary<AchievementType, List<Achievement>>();

		tempAchievements.Add(
			AchievementType.red,
			new List<Achievement>(){
				new Achievement(){countToUnlock = 10,    Message = "Collect 10 Red Fruits",    achID = "ACHIEVEMENT_ID_RED_1", Jewels = 2 },
				new Achievement(){countToUnlock = 1000,  Message = "Collect 1000 Red Fruits",  achID = "ACHIEVEMENT_ID_RED_2", Jewels = 8 },
				new Achievement(){countToUnlock = 7500,  Message = "Collect 7500 Red Fruits",  achID = "ACHIEVEMENT_ID_RED_3", Jewels = 25 },
			}
		); 

		tempAchievements.Add(
			AchievementType.crocodile,
			new List<Achievement>(){
				new Achievement(){countToUnlock = 1,   Message = "Remove 1 Crocodile",    achID = "ACHIEVEMENT_ID_CROCODILE_1", Jewels = 2 },
				new Achievement(){countToUnlock = 100, Message = "Remove 100 Crocodiles", achID = "ACHIEVEMENT_ID_CROCODILE_2", Jewels = 7 },
				new Achievement(){countToUnlock = 450, Message = "Remove 450 Crocodiles", achID = "ACHIEVEMENT_ID_CROCODILE_3", Jewels = 10},
			}
		); 

		tempAchievements.Add(
			AchievementType.stars,
			new List<Achievement>(){
				new Achievement(){countToUnlock = 10,   Message = "Collect 10 Stars",     achID = "ACHIEVEMENT_ID_STARS_1", Jewels = 2 },
				new Achievement(){countToUnlock = 150,  Message = "Collect 150 Stars",    achID = "ACHIEVEMENT_ID_STARS_2", Jewels = 14 },
				new Achievement(){countToUnlock = 350,  Message = "Collect 350 Stars",    achID = "ACHIEVEMENT_ID_STARS_3", Jewels = 25},
			}
		); 

		tempAchievements.Add(
			AchievementType.facebook_login,
			new List<Achievement>(){
				new Achievement(){countToUnlock = 1,    Message = "Log-in to your Facebook account",    achID = "ACHIEVEMENT_ID_FACEBOOK_LOGIN", Jewels = 20 },
			}
		);	
		
		tempAchievements.Add(
			AchievementType.item_spoon,
			new List<Achievement>(){
				new Achievement(){countToUnlock = 1,   Message = "Use Spoon Item 1 time",     achID = "ACHIEVEMENT_ID_SPOON_1", Jewels = 2 },
				new Achievement(){countToUnlock = 10,  Message = "Use Spoon Item 10 times",    achID = "ACHIEVEMENT_ID_SPOON_2", Jewels = 5 },
				new Achievement(){countToUnlock = 50,  Message = "Use Spoon Item 50 times",    achID = "ACHIEVEMENT_ID_SPOON_3", Jewels = 15},
			}
		);

		_achievements = tempAchievements;
		
		//init _achievementKeeper
		_achievementKeeper = new Dictionary<AchievementType, AchievementKeeper>();
	}
	
	public string AchivementsToString()
	{
		var newAchivements = new Dictionary<string, object>();
		
		// Walks the enum by casting 0 up to one less than the number of names, so it relies on
		// values running 0, 1, 2 and leaves out the last-declared name.
		int maxAchievement = Enum.GetNames(typeof(AchievementType)).Length - 1;
		
		for(int a = 0 ; a < maxAchievement ; ++a)
		{
			AchievementType achievementType = (AchievementType)a;
			
			var entries = new Dictionary<string, object>();
			// Indexes the keeper directly, so this throws if Init has not created an entry for the
			// type.
			entries["count"]       = _achievementKeeper[achievementType].count;
			entries["unlockGrade"] = _achievementKeeper[achievementType].unlockGrade;
			
			newAchivements[achievementType.ToString()] = entries;
		}

		return Json.Serialize(newAchivements);
	}
	
	public void Init(string json)
	{	RiverLogger.Log("RestoreAchivements::json = " + json );
		// Null when the text is not a JSON object; every type then starts from zero.
		var deserializedValues = Json.Deserialize(json) as Dictionary<string, object>;
		
		int maxAchievement = Enum.GetNames(typeof(AchievementType)).Length - 1;

		// Clearing first lets Init run again without Add throwing on duplicate keys.
		_achievementKeeper.Clear();
		
		for(int a = 0 ; a < maxAchievement ; ++a)
		{
			AchievementType achievementType = (AchievementType)a;

			AchievementKeeper newAchievementKeeper;
			
			if(deserializedValues != null && deserializedValues.ContainsKey( achievementType.ToString() ))
			{
				Dictionary<string, object> jsonAchievement = deserializedValues[ achievementType.ToString() ] as Dictionary<string, object>;
			
				// Convert.ToInt32 accepts the long or double values that MiniJSON produces for
				// numbers.
				newAchievementKeeper = new AchievementKeeper()
				{
					count       = Convert.ToInt32(jsonAchievement["count"]),
					unlockGrade = Convert.ToInt32(jsonAchievement["unlockGrade"])
				};	
			}
			else
			{
				newAchievementKeeper = new AchievementKeeper()
				{
					count       = 0,
					unlockGrade = 0
				};		
			}			

			_achievementKeeper.Add(achievementType, newAchievementKeeper);
		}
	}
	
	/// <summary>
	/// A count of 0 means add one; any other count replaces the total outright, so a lower value
	/// moves it backward. Types that Init did not create are ignored.
	/// </summary>
	public void RegisterEvent(AchievementType type, int count = 0 )
	{	
		if( !_achievementKeeper.ContainsKey( type ) )
		{
			return;
		}

		List<Achievement> achievementList = _achievements[ type ];

		AchievementKeeper temp = _achievementKeeper[ type ];

		int prevCount = temp.count;

		if( count == 0 )
			temp.count++;
		else
		{
			temp.count = count;	
		}
		// 획득 개수 초과 조건 
		if( maxCount < temp.count )
		{
			temp.count = maxCount;
		}

		// 로그인 상태가 아니거나 모든 업적을 달성한 경우는 업적 갱신을 호출하지 않는다. 
		// Every unclaimed tier is checked, so a tier crossed before the one below it is claimed is
		// still reported.
		for( int grade = temp.unlockGrade; Social.localUser.authenticated && grade < achievementList.Count; ++grade )
		{
			// 다음 업적 조건이 현재 카운트에서 달성 되었는지 확인
			int prevunlockcount = prevCount / achievementList[ grade ].countToUnlock;
			// Integer division gives 0 below the threshold and at least 1 at or above it. For
			// threshold 10, a previous count of 9 and a new count of 10 give 0 and 1, so the tier
			// is reported; a previous count of 15 gives 1, so it is not reported again.
			int unlockcount = temp.count / achievementList[ grade ].countToUnlock;
			
			if( prevunlockcount == 0 && 1 <= unlockcount )
			{			
				// 업적 달성 여부, 성공/실패 (업적이 정의되지 않은 경우는 실패 리턴)
				string achiveid = achievementList[ grade ].achID;

				// Progress 100 marks the achievement complete; the callback ignores the outcome.
				if(! string.IsNullOrEmpty(achiveid))
					Social.ReportProgress( 
						achievementList[grade].achID, 
						100f, 
						delegate( bool bSuccess ){
				               	} 
					);		
			} 
		}	
	}
	public void RegisterEvent(string typestring, int count = 0 )
	{
		AchievementType type = ParseToAchievement( typestring );
		RegisterEvent( type, count );
	}
	/// <summary>
	/// Adds to the stored total and passes the sum as an absolute count; for example, a stored 8
	/// plus 5 registers 13. RegisterEvent reads a sum of 0 as a single increment.
	/// </summary>
	public void RegisterEventAdd(string typestring, int count)
	{
		AchievementType type = ParseToAchievement( typestring );
		
		if( !_achievementKeeper.ContainsKey( type ) )
		{
			return;
		}

		RegisterEvent( type, _achievementKeeper[type].count + count);
	}
	
	/// <summary>
	/// Returns the shared list itself, so a caller's changes alter the tier table.
	/// </summary>
	public List<Achievement> GetAchievement( AchievementType type )
	{
		if( _achievements.ContainsKey( type ) )
		{
			return _achievements[ type ];
		}

		return null;
	}
	
	public List<Achievement> GetAchievement( string typestring )
	{
		AchievementType type = ParseToAchievement( typestring );
		
		return GetAchievement( type );
	}
	
	/// <summary>
	/// Returns the live keeper object, or null before Init or for an unknown type.
	/// </summary>
	public AchievementKeeper GetAchievementKeeper( AchievementType type )
	{
		if(_achievementKeeper.ContainsKey( type ))
		{
			return _achievementKeeper[ type ];
		}

		return null;
	}
	
	public AchievementKeeper GetAchievementKeeper( string typestring)
	{
		AchievementType type = ParseToAchievement( typestring );
		
		return GetAchievementKeeper( type );
	}

	/// <summary>
	/// Claims at most one tier per call and returns its jewels, or 0 when nothing is claimable. For
	/// example, red with count 1500 and unlockGrade 0 pays 2, then 8 on the next call; a third call
	/// pays 0 because 1500 is below 7500.
	/// </summary>
	public int ClaimAchievements( string typestring )
	{
		AchievementType type = ParseToAchievement( typestring );
		
		Achievement canClaimAchievement = GetCanClaimAchievement( type );
		
		if(canClaimAchievement != null)
		{
			List<Achievement> achievementList = _achievements[ type ];

			_achievementKeeper[ type ].unlockGrade++;

			if(_achievementKeeper[ type ].unlockGrade > achievementList.Count)
			{
				_achievementKeeper[ type ].unlockGrade = achievementList.Count;
			}

			return canClaimAchievement.Jewels;
		}

		return 0;
	}
	
	/// <summary>
	/// Returns the next unclaimed tier only when its threshold is reached; it returns null when the
	/// type has no table, every tier is claimed, or the count is still short.
	/// </summary>
	private Achievement GetCanClaimAchievement( AchievementType type )
	{
		if(!_achievements.ContainsKey( type ))
		{
			return null;
		}
		
		List<Achievement> achievementList = _achievements[ type ];
		
		if( _achievementKeeper[ type ].unlockGrade >= achievementList.Count )
		{
			return null;
		}
		
		Achievement currentAchievement = achievementList[ _achievementKeeper[ type ].unlockGrade ];
		
		if(_achievementKeeper[ type ].count >= currentAchievement.countToUnlock)
		{
			return currentAchievement;
		}
		
		return null;
	}
		
	public Achievement GetCanClaimAchievement( string typestring )
	{
		AchievementType type = ParseToAchievement( typestring );
		
		return GetCanClaimAchievement( type );
	}
	
	/// <summary>
	/// Returns the next unclaimed tier whatever the count, or null once all are claimed.
	/// </summary>
	private Achievement GetCurrentAchievement( AchievementType type )
	{
		if(!_achievements.ContainsKey( type ))
		{
			return null;
		}

		List<Achievement> achievementList = _achievements[ type ];

		if( _achievementKeeper[ type ].unlockGrade >= achievementList.Count )
		{
			return null;
		}

		
		return achievementList[ _achievementKeeper[ type ].unlockGrade ];
	}
	
	public Achievement GetCurrentAchievement( string typestring )
	{
		AchievementType type = ParseToAchievement( typestring );
		
		return GetCurrentAchievement( type );
	}
	
	/// <summary>
	/// Matches declared names exactly and case-sensitively; any other string, including a number,
	/// becomes AchievementType.none.
	/// </summary>
	private AchievementType ParseToAchievement( string typestring )
	{
		if(Enum.IsDefined(typeof(AchievementType), typestring))
		{
			return ((AchievementType)Enum.Parse(typeof(AchievementType), typestring));
		}
		
		return AchievementType.none;
	}

	// 달성 가능한 업적존재 확인
	public bool IsExistClaimAchievement()
	{
		// Same enum walk as AchivementsToString; returns true at the first type with a claimable
		// tier.
		int maxAchievement = Enum.GetNames(typeof(AchievementType)).Length - 1;
		
		for(int a = 0 ; a < maxAchievement ; ++a)
		{
			AchievementType achievementType = (AchievementType)a;
			
			Achievement canClaimAchievement = AchievementsManager.Instance.GetCanClaimAchievement( achievementType );
			
			if(canClaimAchievement != null)
				return true;
		}
		return false;
	}
}
