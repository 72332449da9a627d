using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

// A piece on the board: its puzzle object (ItemObject) and the square it stays on.
public abstract class Item
{
	public ItemType itemType;
	protected internal ItemObject itemObject;
	protected internal Square staySquare;
	protected Square targetSquare;
	protected int score;

	public Item( ItemType itemType )
	{
		this.itemType = itemType;
		score = GamePlay.Instance.normalScore;
		LoadGameObject(itemType);
	}

	// puzzleObjects holds one prefab per ItemType (the first one stands in for a missing entry).
	public virtual void LoadGameObject( ItemType itemType )
	{
		GamePlay gamePlay = GamePlay.Instance;
		int index = (int)itemType < gamePlay.puzzleObjects.Length ? (int)itemType : 0;
		GameObject obj = GameObject.Instantiate(gamePlay.puzzleObjects[index]);
		obj.SetActive(true);
		obj.transform.SetParent(this is ItemNormal ? gamePlay.prefab_items : gamePlay.prefab_obstacle);
		obj.transform.localScale = new Vector3(gamePlay.Scale_ItemX, gamePlay.Scale_ItemY, 1.0f);
		itemObject = obj.GetComponent<ItemObject>();
		itemObject.SetScript(this);
		if (itemObject.ObjItem != null) {
			itemObject.SetSprite(itemType);
		}
	}

	public abstract void DestroyAnimation( bool bOnlySelf = false );

	public virtual void DestroyOnlyObject()
	{
		GameObject.Destroy(itemObject.gameObject);
	}

	public Square GetStaysquare()
	{
		return staySquare;
	}

	public int Row
	{
		get { return staySquare.Row; }
	}

	public int Col
	{
		get { return staySquare.Col; }
	}

	// World position of the puzzle object; Square.Position is local to the board.
	public Vector3 Position
	{
		get { return itemObject.transform.position; }
	}

	public Vector3 LocalPosition
	{
		get { return itemObject.transform.localPosition; }
		set { itemObject.transform.localPosition = value; }
	}

	// Placed at once (map setup, lava spread).
	public void NormalIn( Square square )
	{
		square.SetItem(this);
		LocalPosition = square.Position;
	}

	// The old square keeps its reference; callers clear it (swap, bag jump).
	public void MoveIn( Square square )
	{
		square.SetItem(this);
		itemObject.transform.DOLocalMove(square.Position, GamePlay.Instance.ItemMoveSpeed);
	}

	public void SuffleMoveIn( Square square )
	{
		square.SetItem(this);
		itemObject.transform.DOLocalMove(square.Position, GamePlay.Instance.SufflingTime);
	}

	// Falls along path (board positions, ending at square) in ItemDropSpeed, then bounces.
	public void DropIn( Square square, List<Vector3> path )
	{
		square.SetItem(this);
		if (path.Count == 0) {
			path.Add(square.Position);
		}
		ItemObject obj = itemObject;
		obj.transform.DOLocalPath(path.ToArray(), GamePlay.Instance.ItemDropSpeed, PathType.Linear, PathMode.Full3D)
			.OnComplete(() => { if (obj) obj.PlayAnimation(ItemAniType.drop); });
	}

	public void Hint()
	{
		PlayAnimation(ItemAniType.hint);
	}

	public void UnHint()
	{
		if (itemObject && itemObject.GetPreAniType() == ItemAniType.hint) {
			PlayAnimation(ItemAniType.idle);
		}
	}

	public void Punch()
	{
		PlayAnimation(ItemAniType.punch);
	}

	public void PlayAnimation( ItemAniType type )
	{
		if (itemObject) {
			itemObject.PlayAnimation(type);
		}
	}
}
