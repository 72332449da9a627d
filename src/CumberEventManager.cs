/*
 * Keeps the active board events and runs them one after another each time EventProcess is driven
 * as a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CumberEventManager
{
	private List<CumberEvent> eventlist = new List<CumberEvent>();

	/// <summary>
	/// Set by the constructor, so it refers to the most recently created manager.
	/// </summary>
	public static CumberEventManager Instance;	// singleton

	public CumberEventManager()
	{
		Instance = this;
	}
	public void InitComberEvent()
	{
		eventlist.Clear();
	}
	
	// 이벤트는 여러군데에서 동시에 발생할 수 있으니 추가하여 처리
	// ex> 가방사건 (가방은 많을 수 있다)
	public void AddCumberEvent( CumberEventType type )
	{
		CumberEvent ce = new CumberEvent( type );
		ce.TurnOn( true ); // 생성시 on 
		RiverLogger.Log( "ent = " + ce );
		eventlist.Add(ce);
	}
	
	
	public IEnumerator EventProcess()
	{		
		for(int i = 0 ; i < eventlist.Count ; i++)
		{
			CumberEvent ent = eventlist[i];
			
			// Yielding on each event's coroutine finishes one event before the next starts.
			yield return GamePlay.Instance.StartCoroutine( ent.CumberProcess() );
		}
	}

	public CumberEvent GetCumberEvent( CumberEventType cumberType )
	{
		// Returns the first event of that type, or null.
		CumberEvent ce = eventlist.Find(
			delegate(CumberEvent obj){ 
				return obj.type == cumberType;
			} 
		);
		return ce;
	}

	private void Destory()
	{
		for(int i = 0 ; i < eventlist.Count; i++)
		{	
			eventlist[i].DestoryAll();		
		}
		
		eventlist.Clear();
	}
	
}
