/*
 * Holds the items of one match together with its square and combine type, and plays their
 * destruction as a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Combine
{
	private static int soundcounter = 0;

	public Square square;
	public CombineType type = CombineType.match3;
	private List<Item> items = new List<Item>();
	
	public Combine()
	{
		items.Clear();
	}
	
	public void  AddItems( List<Item> pItems )
	{
		items.AddRange(pItems);
	}
	
	public void  AddItem( Item item )
	{
		items.Add(item);
	}

	public List<Item> GetItems()
	{
		return items;
	}
	/// <summary>
	/// Destroys items from the end of the list until it is empty, and the static counter shares the
	/// every-third-item sound across all instances. It pauses 0.05 seconds per item outside ME
	/// mode, then waits the game's combine gap.
	/// </summary>
	public IEnumerator DestoryAnimation( bool bOnlySelf = false )
	{
		while(items.Count > 0)
		{
			items[ items.Count-1 ].DestroyAnimation( bOnlySelf );
			items.RemoveAt(items.Count-1);

			soundcounter++;
			if ( soundcounter >= 256 )
				soundcounter = 0;
			// 3 개에서 1번만 발생시킴 
			if ( soundcounter % 3 == 0 )
			{
				Singleton<SoundEffect>.Instance.PlaySoundRandom( SoundEffect.Combo );
				Singleton<SoundEffect>.Instance.PlaySound( SoundEffect.Explosion , 0 );
			}

			// Effect 는 0.05 속도로 발생 
			if ( GamePlay.isMEMode == false)
				yield return new WaitForSeconds(0.05f);
		}
		
		yield return new WaitForSeconds(GamePlay.Instance.ItemConbineGapTime);


	}
	
}
