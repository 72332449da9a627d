using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// One cell of the board (row 0 is the bottom) and the item staying on it.
public class Square
{
	public SquareType squareType;
	private int row;
	private int col;
	private Vector3 position;
	private Transform parent;
	private GameObject squareObject;
	private Item item;

	public Square( int row, int col, SquareType squareType )
	{
		this.row = row;
		this.col = col;
		this.squareType = squareType;
		position = new Vector3(Map.Instance.MAP_START_X + col * GamePlay.Instance.SQUARE_WIDTH,
			Map.Instance.MAP_START_Y + row * GamePlay.Instance.SQUARE_HEIGHT, 0.0f);
	}

	public int Row { get { return row; } }
	public int Col { get { return col; } }
	// Local position on the board containers.
	public Vector3 Position { get { return position; } }
	public float PositionX { get { return position.x; } }
	public float PositionY { get { return position.y; } }

	public void SetParent( Transform parent )
	{
		this.parent = parent;
	}

	// The tile (tileObjects[0]) shows spriteSquare[squareType].
	public void LoadObjects()
	{
		squareObject = GameObject.Instantiate(GamePlay.Instance.tileObjects[0]);
		squareObject.SetActive(true);
		squareObject.transform.SetParent(parent);
		squareObject.transform.localPosition = position;
		squareObject.transform.localScale = Vector3.one;
		SetSquareSprite();
	}

	void SetSquareSprite()
	{
		Image image = squareObject != null ? squareObject.GetComponent<Image>() : null;
		if (image != null) {
			image.sprite = GamePlay.Instance.spriteSquare[(int)squareType];
		}
	}

	public GameObject GetSquareObject()
	{
		return squareObject;
	}

	public void RemoveAllObjects()
	{
		if (item != null && item.itemObject) {
			GameObject.Destroy(item.itemObject.gameObject);
		}
		item = null;
		if (squareObject != null) {
			GameObject.Destroy(squareObject);
			squareObject = null;
		}
	}

	public Item GetItem()
	{
		return item;
	}

	public void SetItem( Item item )
	{
		this.item = item;
		if (item != null) {
			item.staySquare = this;
		}
	}

	public void RemoveItem()
	{
		item = null;
	}

	// Lava takes the square: the item shrinks away.
	public void DestoryItem()
	{
		if (item != null) {
			Map.Instance.DecreaseCount(item.itemType);
			item.DestroyOnlyObject();
			item.staySquare = null;
			item = null;
		}
	}

	// A bag lands here: the item is gone at once.
	public void RemoveItemImmediatly()
	{
		if (item != null) {
			Map.Instance.DecreaseCount(item.itemType);
			if (item.itemObject) {
				GameObject.Destroy(item.itemObject.gameObject);
			}
			item.staySquare = null;
			item = null;
		}
	}

	// The ice breaks: the square turns normal, the item stays and is no longer due for removal.
	public void RemoveBlock()
	{
		if (squareType != SquareType.frozen) {
			return;
		}
		squareType = SquareType.normal;
		SetSquareSprite();
		if (item is ItemNormal) {
			((ItemNormal)item).WillRemove = false;
		}
		MissionManager.Instance.AddScore(0, MissionType.frozen);
	}

	public bool CanMoveItemIn()
	{
		return squareType != SquareType.none && item == null;
	}

	public bool CanMoveItemOut()
	{
		return squareType == SquareType.normal && item is ItemNormal;
	}

	// Frozen squares match but do not move.
	public bool CanMoveRemoveItem()
	{
		return squareType != SquareType.none && item is ItemNormal;
	}

	public bool CanRandomMove()
	{
		return CanMoveItemOut();
	}

	public void RandomMove()
	{
		if (CanRandomMove()) {
			item.PlayAnimation(ItemAniType.random);
		}
	}

	// Up, down, left, right; off-board and none squares are left out.
	public List<Square> GetNeighbors()
	{
		List<Square> list = new List<Square>();
		AddBoardSquare(list, row + 1, col);
		AddBoardSquare(list, row - 1, col);
		AddBoardSquare(list, row, col - 1);
		AddBoardSquare(list, row, col + 1);
		return list;
	}

	public List<Square> Get8Neighbors()
	{
		List<Square> list = new List<Square>();
		for (int r = row - 1; r <= row + 1; r++) {
			for (int c = col - 1; c <= col + 1; c++) {
				if (r != row || c != col) {
					AddBoardSquare(list, r, c);
				}
			}
		}
		return list;
	}

	static void AddBoardSquare( List<Square> list, int r, int c )
	{
		Square square = Map.Instance.GetSquare(r, c);
		if (square != null && square.squareType != SquareType.none) {
			list.Add(square);
		}
	}

	// Nothing above but the edge or a hole: new items come in here.
	bool IsTop()
	{
		Square up = Map.Instance.GetSquare(row + 1, col);
		return up == null || up.squareType == SquareType.none;
	}

	// An item can come through it: empty, or its item can move.
	bool IsOpen()
	{
		return squareType != SquareType.none && (item == null || CanMoveItemOut());
	}

	static bool IsDiagonalDrop()
	{
		return GamePlay.Instance.ItemDropStyle == Map.DropStyle.diagonal.ToString();
	}

	// The square this one is fed from: the one above while it is open, else (diagonal style) the
	// upper left or upper right, an empty one first so Map.SmoothIn follows the way an item came.
	public Square CanSearchDirection()
	{
		if (IsTop()) {
			return null;
		}
		Square up = Map.Instance.GetSquare(row + 1, col);
		if (up.IsOpen()) {
			return up;
		}
		if (!IsDiagonalDrop()) {
			return null;
		}
		Square left = Map.Instance.GetSquare(row + 1, col - 1);
		Square right = Map.Instance.GetSquare(row + 1, col + 1);
		if (left != null && left.CanMoveItemIn()) return left;
		if (right != null && right.CanMoveItemIn()) return right;
		if (left != null && left.IsOpen()) return left;
		if (right != null && right.IsOpen()) return right;
		return null;
	}

	// For an empty square: the nearest square above whose item can fall in (through empty squares,
	// diagonally past a blocked way in diagonal style), this square itself when the fall starts at
	// the top (a new item is made), or null. path gets the board positions down to this square.
	public Square SearchCanMoveBlockUp( List<Vector3> path )
	{
		Square source = SearchSource(path);
		if (source == this) {
			path.Clear();
			path.Add(position);
		}
		return source;
	}

	Square SearchSource( List<Vector3> path )
	{
		path.Insert(0, position);
		if (IsTop()) {
			return this;
		}
		Square found = SearchFrom(Map.Instance.GetSquare(row + 1, col), path);
		if (found != null || !IsDiagonalDrop()) {
			return found;
		}
		Square[] sides = { Map.Instance.GetSquare(row + 1, col - 1), Map.Instance.GetSquare(row + 1, col + 1) };
		foreach (Square side in sides) {
			found = side == null ? null : SearchFrom(side, path);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	// The square above: its item falls in, or, when it is empty, the search goes on from it; its top
	// (a new item) counts as this square's own top.
	Square SearchFrom( Square next, List<Vector3> path )
	{
		if (next.CanMoveItemOut()) {
			return next;
		}
		if (!next.CanMoveItemIn()) {
			return null;
		}
		List<Vector3> subPath = new List<Vector3>();
		Square found = next.SearchSource(subPath);
		if (found == null) {
			return null;
		}
		path.InsertRange(0, subPath);
		return found == next ? this : found;
	}
}
