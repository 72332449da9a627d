using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CumberEvent
{
	public CumberEventType type;
	// 몇턴에 1번 발생하는지 기준 
	private int delayTurn;
	private int delayMaxTurn;
	private bool bOn;
	
	private List<Square> combers = new List<Square>();
	
	public CumberEvent(CumberEventType type)
	{
		this.type = type;
		// Bag fires every 5 turns and lava fires every turn. Any other type stays at 0, so it
		// fires on every call.
		switch(type)
		{
		case CumberEventType.event_bag:
			delayTurn = 5;
			delayMaxTurn = 5;
			break;
		case CumberEventType.event_lava:
			delayTurn = 1;
			delayMaxTurn = 1;
			break;
		}
	}
	// 사건 발생이 가능함을 On Off
	// return - true (사건이 발생), false (사건 발생하지 않음)
	public bool TurnOnTime()
	{
		// Counts down one turn per call and resets to the maximum when it fires. With a maximum of
		// 5 it fires on the 5th, 10th and so on.
		delayTurn--;
	
		if( delayTurn <= 0 )
		{
			delayTurn = delayMaxTurn;
			return true;		
		}
	
		return false;
	}

	// 시간에 관계 없이 On/OFF
	public void TurnOn( bool bOn )
	{
		this.bOn = bOn;
	}

	public void AddEvent(Square square)
	{
		combers.Add(square);
	}
	
	// 용암 
	private IEnumerator OnEventLava()
	{
		Square target = null;
		bool bExistTarget = false;
		int rnd = 0;

		// 자신이 없으면 
		if(combers.Count == 0)
		{
		// With no lava on the board yet, each row tries random columns and stops at the first
		// square that can give up its item. The target is null if no such square is hit.
		for(int row=0;row<Map.Instance.maxRow;row++)
		{
			for(int col=0;col<Map.Instance.maxCol;col++)
			{
				rnd = UnityEngine.Random.Range(0, Map.Instance.maxCol);
				target = Map.Instance.GetSquare(row, rnd);
				if ( target.CanMoveItemOut() )
				{
					bExistTarget = true;
					break;
				}
			}		
				
			if ( bExistTarget == true )
				break;
		}
		if ( bExistTarget == false )
			target = null;
		}
		else
		{
			foreach(Square square in combers)
			{
				List<Square> neighbors = square.GetNeighbors();
			
			for(int i=0;i<neighbors.Count;i++)
			{
				if(target != null)			
				{
					// Among free neighbours, a lower Row value replaces the current pick. The
					// first free neighbour found sets the initial pick.
					if(target.Row > neighbors[i].Row && neighbors[i].CanMoveItemOut()) 	// 가장 아래쪽 Square 중에서 선택 
					{
						target = neighbors[i];					
					}
				}
				else
				{
					if( neighbors[i].CanMoveItemOut() )
					{
						target = neighbors[i];	
						break;
					}
				}
			}} // combers foreach 
		}
	
		if(target != null)
		{
			target.DestoryItem();
			Map.Instance.GenItem(target, ItemType.lava).NormalIn(target);
			// 용암 미션 처리 
			Mission mission = LevelData.GetMission( MissionType.lava );
			if ( mission != null )
			{
				// Each spread adds one block that must be melted, and the score step keeps the
				// mission tally in line with that.
				mission.amount++;	// 녹아야 할 전체 블럭 갯수 
				MissionManager.Instance.AddScore(-1, MissionType.lava );	// 녹이기 
			}

			AddEvent(target);
		}
		yield break;
	}
	
	// 가방 
	private IEnumerator OnEventBag()
	{
		Square target = null;
		
		List<Square> targetList = new List<Square>();
		
		// 주머니 달라고 하면 넘어가줘서 InCollect 까지 끝나지 않았는데도 넘어갈 수 있음 , 
		// 동시에 뭔가를 할때 블럭의 뒤집힘이 끝나지 않아서, 밑에 Map.Instance.SmoothIn 이 끝나지 않은 상태에서
		// 같은 블럭을 대상으로 가마솥 효과가 일어나서 여러번 큰 소리가 남...

		for(int row=0;row<Map.Instance.maxRow;row++)
		{
			for(int col=0;col<Map.Instance.maxCol;col++)
			{
				target = Map.Instance.GetSquare(row, col);
				// 터질 수 있는 Item 이 있고 존재하면  
				if ( target.CanMoveItemOut() )
				{
					targetList.Add(target);
				}
			}		
		}
		
		// Each bag jumps to a random free square. Once no free square is left, the other bags stay.
		int count = combers.Count;
		Square prevSquare = null;
		
		for(int i=0;i<count;i++)
		{
			if(targetList.Count == 0)
				break;
			target = targetList[Random.Range(0, targetList.Count)];
			// The chosen square is taken out of the list so two bags cannot land on the same
			// square.
			targetList.Remove(target);	// 중복 에러 방지
			
			target.RemoveItemImmediatly();
			
			prevSquare = combers[i];
			
			combers[i].GetItem().MoveIn(target);	// Bag 으로 source 이동 
			combers[i] = target;	//target로 source 교체 

			yield return new WaitForSeconds(GamePlay.Instance.ItemMoveSpeed);

			if( GamePlay.Instance.EffectBagItemTime != 0f )
				combers[i].GetItem().Punch();

			yield return new WaitForSeconds( GamePlay.Instance.EffectBagItemTime );

			// The old square is cleared only after the move and punch have waited, so its item is
			// not dropped in the middle of the animation.
			prevSquare.SetItem(null);
	
			List<Square> missionSquare = target.Get8Neighbors();
			Item item = null;
			for(int i2 = 0 ; i2 < missionSquare.Count; i2++)
			{
                item = missionSquare[ i2 ].GetItem();
				
				if( item != null && item.GetStaysquare().CanMoveItemOut() )
				{

					// This relies on MissionType values being laid out as ItemType plus one.
					Mission mission = GamePlay.Instance.missionManager.GetMission((MissionType)(item.itemType + 1));
					
					if ( mission != null )
					{
						
						targetList.Remove( missionSquare[ i2 ] );
						missionSquare[ i2 ].GetItem().DestroyOnlyObject();
						missionSquare[ i2 ].SetItem( null );
					}
				}
			}
		}
	}
	
	public IEnumerator CumberProcess()
	{

		// 이벤트 발생 On Off 가 On 되어 있다면
		if ( bOn == true )
		{
			// 항상 바로 발생하지 않고, 시간에 따라 발생하기 (대체로 1턴 마다)
			if ( TurnOnTime() == true )
			{
				switch(type)
				{
				case CumberEventType.event_lava:
				{
						yield return Map.Instance.StartCoroutine(OnEventLava());
					break;
				}
				case CumberEventType.event_bag:
				{
						yield return Map.Instance.StartCoroutine(OnEventBag());
						
						//비는 공간 채우기 
						yield return Map.Instance.StartCoroutine( Map.Instance.SmoothIn() );
						
						//빈 블럭 채운 뒤 조합이 있을 수 있으니 검사후 실행 
						yield return Map.Instance.StartCoroutine( Map.Instance.CheckCombine() );
					break;
				}
				}
			}
		}
	}

	public void DestoryAll()
	{
		combers.Clear();
	}

	public void DeleteCumber(Square square)
	{
		if(combers == null)
			return;

		if(square == null)
			return;

		// Adds one more turn than usual before the next firing, so removing a hazard pushes back
		// its next spread.
		delayTurn = delayMaxTurn + 1;	// 1번만 발생
		
		switch(type)
		{
		case CumberEventType.event_lava: //용암
		{
			Mission mission = LevelData.GetMission( MissionType.lava );
			if ( mission != null )
			{
				mission.amount--;	// 녹일 블럭 갯수 계산에서 제거 
			}
			break;
		}
		} // switch
		
		combers.Remove( square );
		
		// Once the last hazard square is gone, the event stops running until it is turned on
		// again.
		if(combers.Count == 0)
		{
			TurnOn( false );
		}
	}	
}
