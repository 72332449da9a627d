/*
 * Implements board obstacles that are hit through DestroyAnimation. A crocodile is built from
 * three layered visuals, with the last one shown. Each hit peels off the top layer with a shrink
 * and regrow, and the hit that finds one layer left flies it to its mission. Lava deletes its
 * cumber event and leaves on its first hit. Every hit adds score, while a bag is not removed here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

//----------------------------------------------
public class ItemObstruction : Item
{
    /// <summary>
    /// Crocodile layers, in creation order; the last entry is the visual currently shown.
    /// </summary>
    List<GameObject> blockObjects = new List<GameObject>();
#region "Constructor"
    public ItemObstruction( ItemType itemType ) : base(itemType){}
#endregion

    /// <summary>
    /// Loads the GameObject.
    /// </summary>
    public override void LoadGameObject(ItemType itemType)
    {
        base.LoadGameObject(itemType);
        switch (itemType)
        {
            case ItemType.crocodile:
                GameObject block = null;

                // Layers are cloned from obstracleObjects entries 0 to 2 and hidden; SetObjItem
                // then renames, activates and binds the last one as the shown visual.
                for( int i = 0; i < 3; i++ )
                {
                    block = GameObject.Instantiate( GamePlay.Instance.obstracleObjects[i]);
                    block.transform.SetParent(itemObject.transform);
                    block.transform.localPosition = Vector3.zero;
                    block.transform.localScale = Vector3.one;
                    block.SetActive(false);
                    AddObject(block);
                }
                itemObject.SetObjItem( blockObjects[blockObjects.Count-1]);
                break;
            case ItemType.lava:
                break;
            case ItemType.bag:
                break;
        }
    }

    /// <summary>
    /// Request the destroy animation.
    /// </summary>
    public override void DestroyAnimation( bool bOnlySelf = false )
    {

        GamePlay.Instance.StartCoroutine(DestroyAnimationRoutine(bOnlySelf));
    }


    IEnumerator DestroyAnimationRoutine( bool bOnlySelf = false )
    {
        // Score is added on every hit, before the type switch, bags included.
        MissionManager.Instance.AddScore(score, MissionType.score);

        switch (itemType)
        {
            case ItemType.lava:
                // The cumber is deleted while staySquare is still set, because RemoveMission
                // clears it.
                CumberEvent lavaEvent = CumberEventManager.Instance.GetCumberEvent(CumberEventType.event_lava);
                if (lavaEvent != null) {
                    lavaEvent.DeleteCumber(staySquare);
                }
                MissionManager.Instance.AddScore(0, MissionType.lava);

                itemObject.PlayAnimation(ItemAniType.disappear);
                RemoveMission(GamePlay.Instance.ItemRemoveAnimationTime);
                break;
            case ItemType.crocodile:
                // The crocodile mission is credited only on the hit that finds one layer left,
                // which is the hit that removes the piece.
                if(blockObjects.Count == 1)
                {
                    MissionManager.Instance.AddScore(0, MissionType.crocodile);
                }
                RemoveScalIn( GamePlay.Instance.ItemRemoveAnimationTime );
                break;
            case ItemType.bag:
                // A bag ends the routine with no removal and no wait.
                yield break;
        }

        yield return new WaitForSeconds( GamePlay.Instance.ItemRemoveAnimationTime );
    }

    #region "Private function"

    void AddObject(GameObject obj )
    {
        blockObjects.Add(obj);
    }

    void RemoveDropDown( float time )
    {
        int ix = blockObjects.Count-1;
        if( ix >= 0 ) {
            blockObjects[ix].GetComponent<Rigidbody2D>().gravityScale = 800f;
            blockObjects[ix].GetComponent<Rigidbody2D>().AddRelativeForce( new Vector2( -20000f, 50000f ) );
            GameObject.Destroy( blockObjects[ix], time );
            blockObjects.RemoveAt(ix);
        }
    }

    void RemoveScalIn( float time )
    {
        // With three layers, the first two hits remove index 2 and then index 1 after the shrink,
        // and show the next lower layer, regrown to item scale. The third hit, with topLayer 0,
        // calls RemoveMission. The callback uses topLayer as captured when the tween started.
        int topLayer = blockObjects.Count-1;
        if( topLayer > 0 ) {
            itemObject.gameObject.transform.DOScale( Vector3.zero, time ).OnComplete(()=>{
                GameObject.Destroy( blockObjects[topLayer] );
                blockObjects.RemoveAt(topLayer);
                itemObject.SetObjItem(blockObjects[topLayer-1]);
                itemObject.gameObject.transform.DOScale( new Vector3( GamePlay.Instance.Scale_ItemX, GamePlay.Instance.Scale_ItemY, 0.0f ), time);
            } );
        }else
        {
            RemoveMission(time);
        }
    }

    void RemoveMission( float time )
    {
        // Crocodile is the mission type for any item type other than lava.
        MissionType missionType = MissionType.crocodile;
        switch (itemType)
        {
            case ItemType.lava:
                missionType = MissionType.lava;
                break;
            case ItemType.crocodile:
                missionType = MissionType.crocodile;
                break;
        }
        // The object is moved from the obstacle container up to its parent before it animates.
        itemObject.transform.SetParent( GamePlay.Instance.prefab_obstacle.parent );
        Mission mission = GamePlay.Instance.missionManager.GetMission(missionType);
        if(mission != null)
        {
            // With a mission, the flight takes twice the time and destruction waits for it; with
            // none, the object is destroyed after the given time where it stands.
            time *= 2;
            Vector3 missionPos = mission.mSprite.gameObject.transform.position;
            itemObject.gameObject.transform.DOMove(missionPos, time).SetEase(Ease.OutCubic);
        }

        GameObject.Destroy( itemObject.gameObject, time );
        Singleton<AchievementsManager>.Instance.RegisterEvent(itemType.ToString(), 0);

        // The square link is cleared last, leaving staySquare null.
        staySquare.RemoveItem();
        staySquare = null;
    }
    #endregion
}
