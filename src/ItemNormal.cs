/*
 * Handles an ordinary match piece: swapping it with a neighbour, scoring it and animating its
 * removal. A swap request, given as a direction or a square, clears the hint and checks that the
 * neighbour can move out, then starts OnSwap on the GamePlay instance. OnSwap moves both pieces,
 * asks the Map for combines, and then either swaps the pieces back or removes the combines, spends
 * one move and waits for the board check. Removal scores the piece, hits adjacent obstructions,
 * spawns a particle effect, and flies the piece to its colour mission or shrinks it away. Point is
 * a per-piece bonus that raises that score and is shown on the piece's label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

//----------------------------------------------
public class ItemNormal : Item
{
    /// <summary>
    /// Flags exposed through Updated and WillRemove; this class only stores them.
    /// </summary>
    private bool updated;
    private bool willremove;
    /// <summary>
    /// Bonus level of this piece. Removal scores (point + 1) times score, so a point of 2 with a
    /// score of 10 gives 30.
    /// </summary>
    private int point;

    public ItemNormal( ItemType itemType ) : base(itemType)
    {
        willremove = false;
        updated = false;
        point = 0;
    }

    /// <summary>
    /// Request the animation.
    /// </summary>
    public  override void DestroyAnimation( bool bOnlySelf = false )
    {
        // Started on the GamePlay instance; this call returns without waiting for the routine.
        GamePlay.Instance.StartCoroutine(DestroyAnimationRoutine(bOnlySelf));
    }
    public override void DestroyOnlyObject( )
    {
        // Shrinks and destroys only the visual, leaving the square link, map count and scores
        // untouched.
        itemObject.gameObject.transform.DOScale(Vector3.zero, GamePlay.Instance.ItemRemoveAnimationTime);
        GameObject.Destroy( itemObject.gameObject, GamePlay.Instance.ItemRemoveAnimationTime );
    }
    IEnumerator DestroyAnimationRoutine( bool bOnlySelf = false )
    {
        if ( staySquare != null) {
            // The score is computed before the branch, so it is still added when the square is
            // frozen. For example, point 1 and score 20 give 40.
            int nPoint = (point + 1) * score;
            // On a frozen square only the block is removed: the piece keeps its square and visual
            // and no map count is decreased, yet the scores and achievement below still apply.
            if (staySquare.squareType == SquareType.frozen) {
                staySquare.RemoveBlock();
            } else {
                // With bOnlySelf set, obstructions next to this piece are left intact.
                if(!bOnlySelf)
                {
                    List<Square> neighbors = staySquare.GetNeighbors();
                    foreach( Square square in neighbors)
                    {
                        // Only obstructions are hit; their own routine scores and removes them.
                        if( square.GetItem() is ItemObstruction)
                        {
                            ItemObstruction item = (ItemObstruction)square.GetItem();
                            item.DestroyAnimation(false);
                        }
                    }
                }

                GameObject objEffect = GameObject.Instantiate<GameObject>(GamePlay.Instance.particleList[0]);
                objEffect.transform.SetParent(GamePlay.Instance.prefab_square);
                objEffect.transform.localPosition = staySquare.Position;
                objEffect.transform.localScale = Vector3.one;
                // With a zero removal time the effect is destroyed at once; otherwise it lives two
                // seconds.
                if ( GamePlay.Instance.ItemRemoveAnimationTime == 0.0f ) {
                    GameObject.Destroy(objEffect);
                } else {
                    GameObject.Destroy(objEffect, 2.0f);
                }

                itemObject.transform.SetParent( GamePlay.Instance.prefab_effects);

                // The colour mission is found by shifting the item type value by one, so item type
                // 2 looks up mission type 3.
                Mission mission = GamePlay.Instance.missionManager.GetMission((MissionType)(itemType + 1));
                if(mission != null)
                {
                    Vector3 missionPos = mission.mSprite.gameObject.transform.position;
                    // The flight to the mission icon takes twice the removal time, and the object
                    // is destroyed when it ends.
                    float time = (GamePlay.Instance.ItemRemoveAnimationTime * 2);
                    itemObject.gameObject.transform.DOMove(missionPos, time).SetEase(Ease.OutCubic);
                    GameObject.Destroy(itemObject.gameObject, time);
                }else
                {
                    itemObject.gameObject.transform.DOScale(Vector3.zero, GamePlay.Instance.ItemRemoveAnimationTime);
                    GameObject.Destroy(itemObject.gameObject, GamePlay.Instance.ItemRemoveAnimationTime);
                }

                // The count, the square link and staySquare are all cleared here. A later call on
                // this piece therefore does nothing, because staySquare is null.
                Map.Instance.DecreaseCount( itemType );
                staySquare.RemoveItem();
                staySquare = null;
            }

            MissionManager.Instance.AddScore(nPoint, MissionType.score);
            // AddScore counts one more than given, so the colour mission gets point + 1, as do the
            // achievements.
            MissionManager.Instance.AddScore(point, (MissionType)(itemType + 1));
            Singleton<AchievementsManager>.Instance.RegisterEventAdd(itemType.ToString(), point + 1);
            yield return new WaitForSeconds( GamePlay.Instance.ItemRemoveAnimationTime );
        }
    }


    public void GetPointAnimation( )
    {
        GamePlay.Instance.StartCoroutine(OnGetPointAnimation());
    }


    IEnumerator OnGetPointAnimation()
    {
        // Does nothing when the visual is gone. Otherwise the scale is set to 0.7 and then tweened
        // back to the configured item scale over GetPointTime.
        if ( itemObject != null) {
            Vector3 scale = new Vector3( GamePlay.Instance.Scale_ItemX, GamePlay.Instance.Scale_ItemY, 0.0f);
            itemObject.gameObject.transform.localScale = new Vector3( 0.7f, 0.7f, 0.0f);
            itemObject.gameObject.transform.DOScale(scale, GamePlay.Instance.GetPointTime);
            yield return new WaitForSeconds(GamePlay.Instance.GetPointTime);
        }
    }

    // Move by mouse
    //
    //
    /// <summary>
    /// Swap the specified neighbor. by mouse
    /// </summary>
    /// <param name="neighbor">direction.</param>
    public void Swap( Vector2 direction )
    {
        // A zero direction is no move. Components are truncated to ints, so (1, 0) targets the
        // next column and (0, -1) the previous row index.
        if( direction.magnitude == 0.0f)
            return ;

        int nRow = staySquare.Row + (int)direction.y;
        int nCol = staySquare.Col + (int)direction.x;

        // Targets outside the map are dropped before the square lookup.
        if (nRow < 0 || nRow >= Map.Instance.maxRow)
            return;

        if (nCol < 0 || nCol >= Map.Instance.maxCol)
            return;

        Square neighborSquare = Map.Instance.GetSquare(nRow, nCol);

        // The hint is cleared even when the neighbour then refuses to move.
        GamePlay.Instance.UnHint();
        if( !neighborSquare.CanMoveItemOut() )
        {
            return;
        }

        // The cast requires the neighbour's item to be an ItemNormal.
        GamePlay.Instance.StartCoroutine(OnSwap((ItemNormal)neighborSquare.GetItem()));
    }

    // Move by NeighborSquare
    //
    //
    /// <summary>
    /// Swap the specified neighbor.
    /// </summary>
    /// <param name="neighbor">Neighbor.</param>
    public void Swap( Square neighborSquare)
    {
        // No bounds check is needed here, since the square is given directly.
        if (neighborSquare == null)
            return;

        GamePlay.Instance.UnHint();
        if (!neighborSquare.CanMoveItemOut())
        {
            return;
        }

        GamePlay.Instance.StartCoroutine(OnSwap((ItemNormal)neighborSquare.GetItem()));
    }

    // ************************************
    // Move common function
    //
    //
    IEnumerator OnSwap( ItemNormal neighbor )
    {
        // Input stays blocked for the whole swap; this routine releases it only on the swap-back
        // path.
        GamePlay.Instance.BlockInput(true);

        // Move
        {
            // The neighbour's square is saved in targetSquare before either piece moves, so each
            // piece can MoveIn to the other's square.
            targetSquare = neighbor.staySquare;
            neighbor.MoveIn( staySquare );
            MoveIn( targetSquare );
            yield return new WaitForSeconds( GamePlay.Instance.ItemMoveSpeed );
        }

        // Swap Result
        List<Combine> combines = Map.Instance.MoveFromUserCombine(staySquare.GetItem(), neighbor);
        // With no combine, the same exchange undoes the swap, and input is unblocked after the
        // move back.
        if(combines.Count == 0)
        {
            // Return
            targetSquare = neighbor.staySquare;
            neighbor.MoveIn( staySquare );
            MoveIn( targetSquare );
            yield return new WaitForSeconds( GamePlay.Instance.ItemMoveSpeed );
            GamePlay.Instance.BlockInput(false);
        }
        else
        {
            // On a match, the routine waits for the combines to be removed, spends one move, then
            // waits for the board check to finish.
            yield return GamePlay.Instance.StartCoroutine( Map.Instance.RemoveCombines( combines, false ));
            // LimitMoves is decremented in place and the new value is shown, so 10 becomes 9.
            UIManager.Instance.SetLimitMoveText( GamePlay.Instance.LimitMoves -= 1);

            yield return GamePlay.Instance.StartCoroutine(Map.Instance.CombineCheckDone());
        }
    }

    #region " **** Property function ****"

    ///////////////////////////////////////////////////////////////////
    // Interface Updated
    //
    public bool Updated
    {
        get
        {
            return updated;
        }
        set
        {
            updated = value;
        }
    }


    ///////////////////////////////////////////////////////////////////
    // Interface WillRemove
    //
    public bool WillRemove
    {
        get
        {
            return willremove;
        }
        set
        {
            willremove = value;
        }
    }


    ///////////////////////////////////////////////////////////////////
    // Interface Point
    //
    public int Point
    {
        get
        {
            return point;
        }
        set
        {
            // A value above the cap is refused; the label shows the stored point.
            if(value <= GamePlay.Instance.maxPointPerItem)
                point = value;

            // The label is refreshed even when the new value was refused.
            itemObject.SetPoint( point );
        }
    }
    //
    //
    #endregion
}
