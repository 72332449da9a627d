using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Attach to Loading Screen canvas.
/// Manages loading visuals and threading priority.
/// </summary>
public class LoadingScreenManager : MonoBehaviour {

    /// <summary>
    /// These are build indices. SceneGameLoader keeps the default of 0.
    /// </summary>
    public static int SceneGameLoader;
    public static int SceneTitle = 1;
	public static int SceneStageSelect = 2;
    public static int SceneGame = 3;

	private static int loadingSceneIndex = 4;
    public static int sceneToLoad = -1;
    
	#region Inspector Variables

	//Loading Visuals
	[Header("Loading Visuals")]
	public Image fadeOverlay;
	public GameObject[] objTips;
	public GameObject objShowObjs;
	public GameObject objHand;
	int tipIndex;

	//Timing Settings
	[Header("Timing Settings")]
	public float waitOnLoadEnd; //the delay after loading is complete
	public float fadeDuration; //the fade in time

	//Loading Settings
	[Header("Loading Settings")]
	public LoadSceneMode loadSceneMode; //scene mode to use when loading the scene asynchronously
	public ThreadPriority loadThreadPriority; //thread to load the scene on

	//Other
	[Header("Other")]
	AsyncOperation operation; //current AsyncOperation
	Scene currentScene;

	#endregion

    /// <summary>
    /// Entry point. The target goes into a static field because this component's Start in the
    /// loading scene reads it after the scene switch.
    /// </summary>
    public static void LoadScene(int levelNum) {
        //팝업창이랑 카운트다운이랑 때때로 결합됨.
        //그 문제를 해소하기 위해서, PopupManager 의존성을 제거하고,
        //콜백 시의 priority 로직을 확실히함.
        Singleton<TimeManager>.Instance.OnTimerCallBack = null;

        // High priority applies only while the loading scene itself loads. StartOperation then
        // switches to loadThreadPriority.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        sceneToLoad = levelNum;
        //Load the scene loader
        UnityEngine.SceneManagement.SceneManager.LoadScene(loadingSceneIndex);
    }

	void Start () {
		// -1 means the scene was opened without LoadScene, so nothing is shown or loaded.
		if (sceneToLoad < 0)
			return;
        //UI Show
        fadeOverlay.gameObject.SetActive(true);

        // The upper bound is exclusive, so the result is 0..Length-1. objTips must not be empty,
        // because index 0 is read later.
        tipIndex = Random.Range(0, objTips.Length);

        for (int i = 0; i < objTips.Length; i++)
        {
            objTips[i].SetActive(false);
        }

        objShowObjs.SetActive(false);

		currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
		
        //Begin async loading
        StartCoroutine(LoadAsync(sceneToLoad));
	}

	///<summary>
	///Load the given scene asynchronously, using the loadSceneMode variable.
	///</summary>
	IEnumerator LoadAsync(int levelNum) {
		float preTime = Time.realtimeSinceStartup;//We need unscaled time because Time.deltaTime and Time.fixedDeltatime is 0 since we freeze the game
        //Show loading visuals
        ShowLoadingVisuals();
        //Wait for fade in
        yield return null;
        //Start fading
        FadeIn();

		// Stage select waits for the Cognito sync with no timeout.
		if (levelNum == SceneStageSelect) {
			while (!Singleton<CognitoManager>.Instance.IsSyncDone) {
				yield return null;
			}
		}

		// Example: waitOnLoadEnd 2 and a sync that took 0.5 give an extra 1.5 s wait. If the sync
		// took 2 or more, there is no extra wait.
		float gapTime = Time.realtimeSinceStartup - preTime;
		if (waitOnLoadEnd > gapTime) {
			yield return new WaitForSeconds(waitOnLoadEnd - gapTime);
		}

        StartOperation(levelNum);

        while (!DoneLoading()) {
            yield return null;
        }
        //Show completion visuals
        ShowCompletionVisuals();
        //Start fade out
        FadeOut();
        //Wait for fading to end
        yield return new WaitForSeconds(fadeDuration);

        if (loadSceneMode == LoadSceneMode.Additive) {
            UnityEngine.SceneManagement.SceneManager.UnloadScene(currentScene.name);
        } else {
            // Activation was held back in StartOperation, so the new scene replaces this one only
            // after the fade-out.
            operation.allowSceneActivation = true;
        }
    }

    void StartOperation(int levelNum) {
        //Set thread priority
        Application.backgroundLoadingPriority = loadThreadPriority;
        //Begin the operation
        operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelNum, loadSceneMode);

        //Ensure we don't activate when we don't want to if we are using mode Single
        if (loadSceneMode == LoadSceneMode.Single)
            operation.allowSceneActivation = false;
    }

    ///<summary>
    ///Return whether the scene is done loading.
    ///</summary>
    private bool DoneLoading() {
        //Return if we're done loading because of load mode
        return (loadSceneMode == LoadSceneMode.Additive && operation.isDone)
        || (loadSceneMode == LoadSceneMode.Single && operation.progress >= 0.9f);
    }

    /// <summary>
    /// Fades the overlay in.
    /// </summary>
    void FadeIn() {
        // The last argument ignores time scale, so the fade still runs while the game is frozen.
        fadeOverlay.CrossFadeAlpha(1, fadeDuration, true);
    }
	
    /// <summary>
    /// Fades the overlay out.
    /// </summary>
    void FadeOut() {
        fadeOverlay.CrossFadeAlpha(0f, fadeDuration, true);
    }

    /// <summary>
    /// Shows visuals for when the scene is loading (or starting to load).
    /// </summary>
    void ShowLoadingVisuals() {
        //Show loading visuals

        objTips[tipIndex].SetActive(true);

        objShowObjs.SetActive(true);

        var path = new List<Vector3>();
        // A single waypoint 90 units to the right of the hand's current local position.
        path.Add(new Vector3(objHand.transform.localPosition.x + 90, objHand.transform.localPosition.y, 0));

        // SetLoops(-1) repeats the move indefinitely.
        objHand.transform.DOLocalPath(path.ToArray(), 1, PathType.Linear, PathMode.Full3D, 10).SetEase(Ease.OutQuad).SetLoops(-1);
    }
	
    /// <summary>
    /// Shows visuals for when the scene is done loading (or starting to load).
    /// </summary>
    void ShowCompletionVisuals() {
        //Hide loading visuals
        objTips[tipIndex].SetActive(false);

        objShowObjs.SetActive(false);

        objHand.SetActive(false);
    }

}
