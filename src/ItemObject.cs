/*
 * Holds the visual of one board piece, namely its image, point label and animator, and links it
 * back to the Item that drives it. Awake binds the child named "item" and the "point" label;
 * SetObjItem swaps in a new visual and binds again. PlayAnimation fires animator triggers named
 * after the animation type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemObject : MonoBehaviour
{
    private Item itemScript;
    private Text txtPoint;
    private Image imgBlock;
    public GameObject objItem;
    public Animator anim;
    private ItemAniType preAniType;

    public GameObject ObjItem
    {
        get
        {
            return this.objItem;
        }
    }

    public Animator Anim
    {
        get
        {
            return this.anim;
        }
    }

    public void SetScript( Item itemScript )
    {
        this.itemScript = itemScript;
    }

    public Item GetScript( ) {
        return itemScript;
    }

    public void SetPoint( int point )
    {
        if( null != txtPoint )
        {
            // Zero hides the label; a positive value shows it with a plus sign, so 3 shows "+3".
            if( 0 != point )
            {
                txtPoint.gameObject.SetActive(true);
                txtPoint.text = "+" + point;
            }
            else
            {
                txtPoint.gameObject.SetActive(false);
            }
        }
    }

    public void SetSprite( ItemType itemType )
    {
        if( imgBlock )
        {
            // The item type value indexes spritePuzzle, and the image takes the sprite's native
            // size.
            imgBlock.sprite = GamePlay.Instance.spritePuzzle[ (int)itemType ];
            imgBlock.SetNativeSize();
        }
        else{
            RiverLogger.LogError("imgBlock is null");
        }
    }

    void Awake()
    {
        Init();
    }

    void Init()
    {
        // If the "item" child has no Image, the image is taken from its Stick_Image child instead.
        Transform item = transform.FindChild( "item" );
        if ( item ) {
            objItem = item.gameObject;
            anim = objItem.GetComponent<Animator>();
            imgBlock = objItem.GetComponent<Image>();

            if ( imgBlock == null ) {
                imgBlock = transform.FindChild("item").FindChild("Stick_Image").gameObject.GetComponent<Image>();
            }
        }
        // The point label is looked up without a check and starts hidden.
        txtPoint = transform.FindChild("point").gameObject.GetComponent<Text>();
        txtPoint.gameObject.SetActive(false);
    }

    public void SetObjItem( GameObject _objitem )
    {
        // Renamed to "item" below so Init binds the new visual; the old one, destroyed only at the
        // end of the frame, loses the name so Init cannot find it.
        if ( objItem ) {
            Destroy( objItem );
            objItem.name = string.Empty;
        }
        _objitem.transform.SetParent( transform );
        _objitem.name = "item";
        _objitem.SetActive( true );
        _objitem.transform.localPosition = Vector3.zero;

        Init();
    }

    public void PlayAnimation( ItemAniType type )
    {
        // A drop that comes right after a punch is ignored, leaving the punch trigger in place.
        if ( type == ItemAniType.drop ) {
            if ( preAniType == ItemAniType.punch ) {
                return;
            }
        }
        if ( anim != null ) {
            // The previous trigger is reset before the new one is set; preAniType changes only
            // when an animator exists.
            anim.ResetTrigger( preAniType.ToString() );
            anim.SetTrigger( type.ToString() );
            preAniType = type;
        }
    }

    public ItemAniType GetPreAniType()
    {
        return preAniType;
    }
}
