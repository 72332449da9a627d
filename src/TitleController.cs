/*
 * Runs the title screen. On start it shows the app version and plays the title sound, then under a
 * loading overlay it sets the login buttons and checks the server's minimum version, opening the
 * update window if the client is older. Playing either loads the stage select scene directly or
 * first asks Facebook to log in again, with a successful login ending in the same scene load.
 * Logout waits for the SDK to report the session closed before notifying the server and Cognito.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Facebook.Unity;
using Facebook.MiniJSON;
using UnityEngine.Networking;
using DG.Tweening;


public class TitleController : MonoBehaviour
{
    public GameObject objWindowExit;            //게임 종료

    public GameObject objPlayBnt;
    public GameObject bntLogout;
    public GameObject bntGuest;
    public GameObject objWindowLoading;         //Loading Screen
    public GameObject objWindowFacebookFail;    //Window - 페이스북 실패
    public GameObject objWindowNetworkFail;     //Window - 인터넷 실패
    public GameObject objWindowSupport;         //Window Support
    public GameObject objWindowUpdate;          //Window Update Info
    public GameObject objPlusJewelsFB;
    
    public Animator[] objTitleObjects;

    public Text txtVersion = null;

    void Start()
    {
        txtVersion.text = Application.version;
        Singleton<SoundEffect>.Instance.PlaySoundRandom(SoundEffect.Title);
        StartCoroutine(StartInit());
    }

    /// <summary>
    /// The loading overlay is hidden only after the version check coroutine ends, including through
    /// any of its early exits.
    /// </summary>
    IEnumerator StartInit()
    {
        SetLoadingScreen(true);
        SetInitButton();
        yield return StartCoroutine(OnVersionCheck());
        SetLoadingScreen(false);
    }

    IEnumerator OnVersionCheck()
    {
        // Once the version has been fetched, the whole check is skipped, so this path does not
        // reopen the update window.
        if (Singleton<RiverServer>.Instance.IsGetVersionDone == true) yield break;
        yield return StartCoroutine(Singleton<RiverServer>.Instance.WaitGetVersion());

        string response = Singleton<RiverServer>.Instance.GetJSONDataFromServer();
        // An empty response is treated as no update being required.
        if (string.IsNullOrEmpty(response)) yield break;

        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict != null && dict.ContainsKey("Item"))
        {
            Dictionary<string, object> itemDict = dict["Item"] as Dictionary<string, object>;
            if (itemDict.ContainsKey("Version"))
            {
                try
                {
                    string strVersion = (string)itemDict["Version"];
                    // Compared part by part, so "1.2.10" is newer than "1.2.9".
                    Version serverVersion = new Version(strVersion);

                    // Application.version must parse too; a malformed string on either side goes
                    // to the catch, and play continues.
                    Version clientVersion = new Version(Application.version);
                    if (clientVersion < serverVersion)
                    {
                        objWindowUpdate.SetActive(true);
                        yield break;
                    }
                }
                catch (FormatException e)
                {
                    // A version that fails to parse is only logged, and the title screen stays
                    // usable.
                    RiverLogger.LogError("limit Version Check Error");
                }
            }

        }
    }

    void SetInitButton()
    {
        RiverLogger.Log("SetInitButton::FB.IsLoggedIn = " + FB.IsLoggedIn);

        // The guest and logout buttons are mutually exclusive, both following the Facebook SDK
        // login state.
        bntGuest.SetActive(!FB.IsLoggedIn);
        bntLogout.SetActive(FB.IsLoggedIn);
        // The bonus jewels marker stays visible until the facebook_login achievement has any
        // unlocked grade, whatever the current login state.
        bool bFBLogin = Singleton<AchievementsManager>.Instance.GetAchievementKeeper(AchievementType.facebook_login).unlockGrade > 0;
        objPlusJewelsFB.SetActive(!bFBLogin);
    }

    void Update()
    {
        // On Android, Escape is the back button; E opens the same exit window.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.E))
        {
            WindowControl.Open(objWindowExit);
        }
    }

    public void WindowClose(GameObject obj)
    {
        obj.SetActive(false);
    }

    public void GameExit() //게임 종료
    {                      
        Application.Quit();
    }

    public void StartStageSelect()
    {
        RiverLogger.Log("StartStageSelect::FB.IsLoggedIn = " + FB.IsLoggedIn);
        // There are three cases: an active SDK session loads directly, a Facebook login recorded
        // by Cognito without a session re-logs in through OnFaceBookLogin, and anything else plays
        // as guest.
        if (FB.IsLoggedIn)
            LoadingGameAsync();
        else if (Singleton<CognitoManager>.Instance.IsFBLogin())
        {
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnFaceBookLogin);
        }
        else
        {
            LoadingGameAsync();
        }
    }

    void LoadingGameAsync()
    {
        StartCoroutine(OnLoadingGameAsync());
    }
    void SetLoadingScreen(bool output)
    {
        objWindowLoading.SetActive(output);
    }

    IEnumerator OnLoadingGameAsync() 
    {
        Singleton<CognitoManager>.Instance.IsTitleToSelect = true;
        Singleton<CognitoManager>.Instance.StartSynctoCognito();
        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneStageSelect);
        yield break;
    }

    public void FBLogin()
    {
        // OnFaceBookLogin hides this overlay whatever the result.
        SetLoadingScreen(true);
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnFaceBookLogin);    //읽기 권한 요청
    }

    void OnFaceBookLogin(IResult result)
    {
        SetLoadingScreen(false);

        // Success is judged by FB.IsLoggedIn rather than by the result object, so a cancelled
        // login also shows the failure window.
        if (FB.IsLoggedIn == false)
        {
            objWindowFacebookFail.SetActive(true);
        }
        else
        {
            SetInitButton();
                        
            // Cognito is told about the login before LoadingGameAsync starts the sync.
            Singleton<CognitoManager>.Instance.FacebookLoginToCognito();
            LoadingGameAsync();
        }
    }

    public void FaceBookLogout()
    {
        StartCoroutine(OnFBLogout());
    }

    IEnumerator OnFBLogout()
    {
        SetLoadingScreen(true);
        FB.LogOut();
        // The loop polls once per frame, and tracking and the Cognito logout run only after the
        // session reads as closed; until then the overlay stays up.
        while (FB.IsLoggedIn == true)
        {
            yield return null;
        }

        Singleton<RiverServer>.Instance.UserTracking("facebook", "logout", string.Empty);
        Singleton<CognitoManager>.Instance.FacebookLogoutToCognito();
        SetLoadingScreen(false);
        SetInitButton();        
    }

}
