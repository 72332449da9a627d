/*
 * Runs the settings menu: ToggleMenu opens and closes it through Animator triggers and a backdrop
 * object. The music, sound-effect and notification toggles flip shared flags on SoundEffect and
 * SimpleNotification, update a "disabled" overlay and persist the new value. Awake publishes
 * Instance and caches the Animator. Start reads the SoundEffect and SimpleNotification singletons,
 * so both must exist by then.
 */
using UnityEngine;

public class SettingManager : MonoBehaviour {

    public static SettingManager Instance;
    /// <summary>
    /// Tracks open or closed so each toggle fires the opposite trigger; it does not read the
    /// Animator's actual state.
    /// </summary>
    private bool bOpen = false;

    public bool IsOpen { get { return bOpen; } }

    private Animator animator;

    public GameObject objAlpha;
    public GameObject objMenuBGDisable;
    public GameObject objMenuEffectDisable;
    public GameObject objMenuNotiDisable;

    void Awake()
    {
        Instance = this;
        animator = GetComponent<Animator>();
    }

	// Use this for initialization
	void Start () {
        
        // Each overlay is active when its feature is off, so it marks the disabled setting in the
        // menu.
        objMenuBGDisable.SetActive(!SoundEffect.Instance.bBgSound);
        objMenuEffectDisable.SetActive(!SoundEffect.Instance.bEffectSound);
        objMenuNotiDisable.SetActive( !SimpleNotification.Instance.IsNotification );
	}

    public void ToggleMenu()
    {
        if( bOpen )
        {
            animator.SetTrigger("Close");
            objAlpha.SetActive(false);
        }
        else
        {
            animator.SetTrigger("Open");
            objAlpha.SetActive(true);
        }
                    
        // Flipped after the trigger, so the branch above always acts on the state before the
        // toggle.
        bOpen = !bOpen;
    }

    public void ToggleBGSound()
    {
        SoundEffect.Instance.bBgSound = !SoundEffect.Instance.bBgSound;

        // When music turns on, a running game, detected by GamePlay.Instance being set, gets a
        // random background track; otherwise the title track plays.
        if(SoundEffect.Instance.bBgSound)
        {
            if( GamePlay.Instance != null )
                SoundEffect.Instance.PlaySoundRandom( SoundEffect.BackGround );
            else
                SoundEffect.Instance.PlaySound( SoundEffect.Title, 0 );
        }
        else
        {
            // Stops only the loop SoundEffect is tracking; sound effects that are already playing
            // are left alone.
            SoundEffect.Instance.Stop();
        }
        
        objMenuBGDisable.SetActive(!SoundEffect.Instance.bBgSound);
        // The flag is persisted through SoundEffect so that its Awake restores it on the next
        // launch.
        SoundEffect.Instance.SaveBgSound( SoundEffect.Instance.bBgSound );
    }

    public void ToggleEffectSound()
    {
        SoundEffect.Instance.bEffectSound = !SoundEffect.Instance.bEffectSound;
        objMenuEffectDisable.SetActive(!SoundEffect.Instance.bEffectSound);
        SoundEffect.Instance.SaveEffectSound( SoundEffect.Instance.bEffectSound );
    }

    public void ToggleNotification() {
        SimpleNotification.Instance.IsNotification = !SimpleNotification.Instance.IsNotification;
        objMenuNotiDisable.SetActive(!SimpleNotification.Instance.IsNotification);
        // Persists through SimpleNotification after the overlay is updated from the new flag.
        SimpleNotification.Instance.SetNotificationBool( SimpleNotification.Instance.IsNotification );
    }
}
