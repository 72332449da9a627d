/*
 * Plays the game's sounds from AudioSources, one per clip name, created in Awake from
 * Resources/Sounds and grouped in the static name arrays. Looping sources (Title and BackGround)
 * count as music and depend on bBgSound; only the last one started is tracked, so Stop and RePlay
 * act on it. All other sources count as effects and depend on bEffectSound. Both flags are loaded
 * from ObscuredPrefs, defaulting to true, and SettingManager flips and saves them.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class SoundEffect : Singleton<SoundEffect> {

    public static string[] Explosion = new string[] {  "explosion" , "explosion_big" , "magic-sfx" , "Item" , "Other eyes2"};

    public static string[] Drop        = new string[] { "bubble2" , "Stripes_bonus" };

    public static string[] Combo       = new string[] {  "3Combo" , "4Combo" , "Other eyes1" , "Other eyes3"};

    public static string[] Special     = new string[] {  "Yeah" , "Laugh" , "HappyTime" , "Meeting" , "feelerrelease" };


    public static string[] Button      = new string[] {  "bubble1" };  

    public static string[] Title       = new string[] {  "bgm_stageselect"};

    public static string[] BackGround  = new string[] {  "bgm_game"};
    


    const string keyBgSound     = "bgSound";
    const string keyEffectSound = "effectSound";

    public bool bEffectSound = true;

    public bool bBgSound = true;


    /// <summary>
    /// Keyed by clip name; Add throws if the same name appears in two arrays.
    /// </summary>
    private Dictionary<string, AudioSource> audioList = new Dictionary<string, AudioSource>();

    /// <summary>
    /// "NONE" is never a key, so Stop and RePlay do nothing until a looping sound has been played.
    /// </summary>
    private string currentLoopSound = "NONE";

    void Awake()
    {
        // The listener sits on this object, so it hears the sources added below.
        gameObject.AddComponent(typeof(AudioListener));
        audioList.Clear();

        AddAudioSouce( Explosion , 0.5f );
        AddAudioSouce( Drop , 0.5f );
        AddAudioSouce( Combo , 0.5f );
        AddAudioSouce( Special , 0.5f );
        AddAudioSouce( Button , 0.5f );
        AddAudioSouce( Title , 1.0f , true);
        AddAudioSouce( BackGround ,1.0f, true);

        bBgSound     = GetBgSound();
        bEffectSound = GetEffectSound();
    }

    private void AddAudioSouce( string[] soundNames , float volume , bool loop = false )
    {
        for( int i = 0 ; i < soundNames.Length ; i ++ )
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            // Each name maps to Resources/Sounds/<name>; if no AudioClip loads, the source has no
            // clip and plays nothing.
            source.clip = Resources.Load("Sounds/" + soundNames[i]) as AudioClip;
            source.volume = volume;
            source.loop = loop;
            audioList.Add(soundNames[i], source);
        }
    }

    public void PlaySound( string[] soundNames , int index )
    {
        // index must be inside the array or it throws; a name with no source is ignored.
        string sound = soundNames[index];
        if(audioList.ContainsKey(sound))
        {
            if(audioList[sound].loop)
            {
                if(!bBgSound)
                    return;
                // Stops the previous loop before tracking the new one, so only one music track
                // plays at a time.
                Stop();
                currentLoopSound = sound;
            }
            else
            {
                if(!bEffectSound)
                    return;
            }

            audioList[sound].Play();
        }
    }

    public void PlaySoundRandom( string[] soundNames )
    {
        // The integer Random.Range excludes its upper bound, so the index is 0 to Length−1; for a
        // one-name array it is always 0.
        int index = Random.Range(0,soundNames.Length);
        PlaySound( soundNames , index );
    }

    public void Stop()
    {
        if(audioList.ContainsKey(currentLoopSound))
            audioList[currentLoopSound].Stop();
    }

    public void RePlay()
    {
        if( audioList.ContainsKey( currentLoopSound ) )
            audioList[currentLoopSound].Play();
    }


    // 사운드 설정
    public void SaveBgSound( bool bBgSound )
    {
        ObscuredPrefs.SetBool(keyBgSound, bBgSound);
    }

    // 사운드 설정
    public void SaveEffectSound( bool bEffectSound )
    {
        ObscuredPrefs.SetBool(keyEffectSound, bEffectSound);
    }

    public bool GetBgSound()
    {
        // Defaults to true when nothing is stored, so a fresh install starts with music and
        // effects on.
        return ObscuredPrefs.GetBool(keyBgSound,true);
    }

    public bool GetEffectSound()
    {
        return ObscuredPrefs.GetBool(keyEffectSound,true);
    }

}
