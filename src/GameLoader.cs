/*
 * Boot scene logic that starts the platform services in a fixed order and then loads the title
 * scene. Awake starts Facebook initialization. Start caps the frame rate and runs StartLoad, which
 * begins Google Play Games sign-in, waits for Facebook init, and initializes Cognito. It then
 * optionally waits for a Facebook login before starting time, Cognito login, notifications and
 * purchasing, and finally loads LoadingScreenManager.SceneTitle. Two ObscuredPrefs flags remember
 * whether the interactive sign-in was ever attempted and whether it succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;


public class GameLoader : MonoBehaviour {

	#region VARIABLES
    private readonly string keyGameCetnerProcess = "GameCetnerProcess";
    private readonly string keyGameCetnerLogined = "GameCetnerLogined";

    /// <summary>
    /// Set by OnFaceBookLogin and polled by StartLoad.
    /// </summary>
    private bool isFBLoginProcDone = false;
    /// <summary>
    /// Set by InitCallback whether or not init succeeded.
    /// </summary>
    private bool isFBInitProcDone = false;
    #endregion

    void Awake () {
        InitFB();
        Application.runInBackground = false;
    }

    void Start () { 
		int targetFrameRate = 60;

		Application.targetFrameRate = targetFrameRate;

		StartCoroutine(StartLoad());
	}

    IEnumerator StartLoad () {

        InitGameCenter();

        // A failed init ends the wait too; the game then goes on without Facebook.
        while(!FB.IsInitialized && !isFBInitProcDone)
        {
            yield return null;
        }

        Singleton<CognitoManager>.Instance.Init();

        isFBLoginProcDone = false;
        // FB Login 하자.
        if (!FB.IsLoggedIn && Singleton<CognitoManager>.Instance.IsFBLogin()) {
            // OnFaceBookLogin sets the flag for any result, so a cancelled or failed login also
            // lets loading continue.
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnFaceBookLogin);
            
            while (!isFBLoginProcDone) {
                yield return null;
            }
        }

        // Time Manager Initialize
        Singleton<TimeManager>.Instance.Init();
        // Amazon Cognito Login
        Singleton<CognitoManager>.Instance.FacebookLoginToCognito();
        Singleton<SimpleNotification>.Instance.Init();

        Singleton<RiverPurchaseManager>.Instance.Initialize();
        
		// Every service above is started before this scene change.
		UnityEngine.SceneManagement.SceneManager.LoadScene (LoadingScreenManager.SceneTitle);
	}

    private void OnFaceBookLogin(IResult result) {
        isFBLoginProcDone = true;
    }


    private void InitFB() {
        if (FB.IsInitialized) {
            FB.ActivateApp();
        } else {
            //Handle FB.Init
            FB.Init(InitCallback, OnHideUnity);
        }    
    }

    private void InitCallback () {
        isFBInitProcDone = true;
        if (FB.IsInitialized) {
            // Signal an app activation App Event
            FB.ActivateApp();
        } else {
            RiverLogger.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Facebook calls this when its UI hides or shows the game; timeScale 0 freezes scaled time
    /// until it returns.
    /// </summary>
    private void OnHideUnity (bool isGameShown) {
        RiverLogger.Log("OnHideUnity");
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        } else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    private void InitGameCenter() {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();
        PlayGamesPlatform.InitializeInstance(config);

        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();

        // A stored success means sign-in is tried silently on every launch, and the result is not
        // written back.
        if (IsAutoGameCenterLogin()) {
            Social.localUser.Authenticate((bool success) => { });
        }

        else if (!IsGameCenterLoginProcess()) {
            // Without a stored success, sign-in runs only if it was never attempted. The callback
            // marks the attempt for any outcome, so after one failure or refusal neither branch
            // runs on later launches.
            Social.localUser.Authenticate((bool success) => {
                SetGameCenterLoginProcess(true);
                SetAutoGameCenterLogin(success);
            });
        }

    }
    
    private bool IsGameCenterLoginProcess() {
        return ObscuredPrefs.GetBool(keyGameCetnerProcess, false);
    }

    private void SetGameCenterLoginProcess(bool value) {
        ObscuredPrefs.SetBool(keyGameCetnerProcess, value);
    }

    private bool IsAutoGameCenterLogin() {
        return ObscuredPrefs.GetBool(keyGameCetnerLogined, false);
    }

    private void SetAutoGameCenterLogin(bool value) {
        ObscuredPrefs.SetBool(keyGameCetnerLogined, value);
    }

}
