/*
 * Gathers the game's social and store actions: an Android text share sheet, Facebook feed share,
 * app invite and profile picture, Google Play Games achievements and leaderboards, store and
 * cross-promotion links and a feedback mail. Most of them also log a usage event through
 * RiverServer.LogEvent. Awake publishes Instance, which other scripts use to reach these methods.
 * Several paths call Android Java classes directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook;
using Facebook.Unity;

public class SocialManager : MonoBehaviour {

    private const string TAG = "ShareManager::";

    public static SocialManager Instance;

    private string NameTitle = "Monkey Fruits Crush";

    private string ShareText = "#MonkeyFruitsCrush Won’t you play with me?\n";

	private readonly string EstablishURL      = "https://play.google.com/store/apps/details?id=com.example.hellomrmonkey";
    
	private readonly string AppLinks          = "https://fb.me/YOUR_APP_LINK_ID";


    private readonly string imgResourceRoot = "https://cdn.studio.example/games/HelloMrMonkey/Facebook/img/";

    // 리더보드
    public readonly string LEAD_STAGE                                  = "YOUR_LEADERBOARD_STAGE_ID";
    public readonly string LEAD_STARS                                  = "YOUR_LEADERBOARD_STARS_ID";


    private static Action<bool> acr; 
    private static Action<bool> acs;
    private static Action<bool> act;

	// Cross Promote
	private Dictionary<string, string> UrlGames = new Dictionary<string, string> () {

        { "jumpingjelly" , "com.example.jellyjump" },
		{ "branchspin" , "com.example.branchspin" },
		{ "shiningslots" , "com.example.shiningslots" },
		{ "jellybounce" , "com.example.jellybounce" },
		{ "bounce" , "com.example.bounce" },
		{ "jellyjellycrush2" , "com.example.jellyjellycrush2" },
		{ "eggmania" , "com.example.eggmania" }
	};

    void Awake() {
        Instance = this;
    }
	
    public void FacebookShareScreenShot()
    {
        StartCoroutine(OnShareScreenshot());
    }

    /// <summary>
    /// Waits for the end of the frame, then outside the editor opens the Android share chooser with
    /// the title as subject and text plus app link; no image is attached.
    /// </summary>
    IEnumerator OnShareScreenshot()
    {
        yield return new WaitForEndOfFrame();
        
        if(!Application.isEditor)
        {
            AndroidJavaClass jo = new AndroidJavaClass ("android.content.Intent") ;
            AndroidJavaObject jIntent = new AndroidJavaObject("android.content.Intent");
            jIntent.Call<AndroidJavaObject>("setAction",jo.GetStatic<string>("ACTION_SEND")) ; 
            jIntent.Call<AndroidJavaObject>("putExtra",jo.GetStatic<string>("EXTRA_TEXT"), ShareText + AppLinks) ;
            jIntent.Call<AndroidJavaObject>("putExtra",jo.GetStatic<string>("EXTRA_SUBJECT"), NameTitle) ;
            jIntent.Call<AndroidJavaObject>("setType","text/plain") ;

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
            AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
            // createChooser makes Android show an app picker instead of sending straight to a
            // default handler.
            AndroidJavaObject jChooser = jo.CallStatic<AndroidJavaObject>("createChooser",jIntent, NameTitle); 
            currentActivity.Call("startActivity",jChooser);
        }

        // Logged in the editor as well, where no intent is sent.
        RiverServer.Instance.LogEvent("bnt_share" , "touched");
    }

    private void OpenNativeWebView( string aParam )
    {
        Application.OpenURL( aParam );
    }

    public void ShareWin( long score, string machineName )
    {
        ShareFacebook("Big Win!", NameTitle, "I just won " + score + " coins! in " + machineName + " slot :), Click to play with me!", imgResourceRoot + "level_clear.jpg");
    }

    public void ShareLevelup(int level)
    {
        ShareFacebook("I just cleared LEVEL " + level, NameTitle, "If you want to play with me, Click right here!", imgResourceRoot + "level_clear.jpg");
    }

    public void GetUserPicture(GameObject myPicture)
    {
        // Without a Facebook login the picture object is left as it was; with one it is hidden
        // until a picture arrives.
        if( myPicture == null || !FB.IsLoggedIn)
            return;

        myPicture.SetActive(false);

        if(FB.IsLoggedIn) 
            FB.API("me/picture?type=square&height=64&width=64", HttpMethod.GET, delegate(IGraphResult result) {
                if(result.Error == null)
                {
                    SpriteRenderer render = myPicture.GetComponent<SpriteRenderer>();
                    if(render != null)
                    {
                        // The 64 by 64 rect matches the size asked for in the request, with the
                        // pivot at the centre; on an error the object stays hidden.
                        render.sprite = Sprite.Create(result.Texture, new Rect(0, 0, 64,64),new Vector2(0.5f,0.5f));
                        myPicture.SetActive(true);
                    }
                }
            }, null);
    }

    /// <summary>
    /// Treats an app as installed when the package manager returns a launch intent for it; a Java
    /// exception is logged and counted as not installed.
    /// </summary>
    public bool IsAppInstalled( string bundleID)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
        AndroidJavaObject manager = currentActivity.Call<AndroidJavaObject>("getPackageManager"); 

        RiverLogger.Log(" ********LaunchOtherApp ");
        AndroidJavaObject launchIntent = null;
        try {	
            launchIntent = manager.Call<AndroidJavaObject>("getLaunchIntentForPackage",bundleID);
        } catch (Exception ex) { 
            RiverLogger.Log("exception" + ex.Message);
        } 		
        
        if (launchIntent == null)
            return false ;
        return true;
    }



    private void ShareFacebook(string title, string linkname, string message, string imgUrl)
    {
        // Without Facebook init it only logs a warning and returns, so no share event is logged.
        if(!FB.IsInitialized) {
            RiverLogger.LogWarning("YOU MUSE FACEBOOK INIT !!!");
            return;
        }

        FB.FeedShare(
                        string.Empty,
                        new Uri(AppLinks),
                        title,
                        linkname,
                        message,
                        new Uri(imgUrl),
                        string.Empty,
                        ShareCallback
                    );


       
        // Logged as soon as the share is requested; ShareCallback later logs a separate
        // "feedshare" event when the dialog returns.
        RiverServer.Instance.LogEvent("facebook" , "share_feed");
    }

    public void InviteFriends()
    {
        // Sends the app link with the invite image and no callback, so no invite event is logged
        // from here.
        FB.Mobile.AppInvite(
            new Uri(AppLinks),
            new Uri (imgResourceRoot + "invite.jpg"),
            null
        );
    }

    private void ShareCallback (IResult response)
    {
        
        RiverLogger.Log("result = " + response.ToString());
        RiverServer.Instance.LogEvent("facebook" , "feedshare");
    }

    void InviteCallback (IResult response)
    {
        RiverLogger.Log("result = " + response.ToString());
        RiverServer.Instance.LogEvent("facebook" , "invite");
    }




    public void ShowAchivements()
    {
        // If the player is not signed in, it authenticates first and opens the achievements only
        // on success; the touch event is logged at once either way.
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI ();
        }
        else 
        {
            Social.localUser.Authenticate ((bool success) => {
                if (success)	Social.ShowAchievementsUI ();
            });
        }

        RiverServer.Instance.LogEvent("achivements" , "touched");
    }

   	public void ShowLeaderBoard()
   	{
        if (Social.localUser.authenticated)
        {
            // Reports the current level and star scores before opening the stars board; the result
            // callbacks do nothing.
            Social.ReportScore( CognitoManager.Instance.GetScoreLevel() , Instance.LEAD_STAGE, bSuccess =>{} );
            Social.ReportScore( CognitoManager.Instance.GetScoreStars() , Instance.LEAD_STARS, bSuccess =>{} );

    		GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(LEAD_STARS);
        }
        else 
        {
            Social.localUser.Authenticate ((bool success) => {
                // After a successful sign-in this calls itself again and takes the signed-in
                // branch, so that tap logs the leaderboard event twice.
                if (success)	ShowLeaderBoard();
            });
        }

        RiverServer.Instance.LogEvent("leaderboard" , "touched");
   	}

    void ShowLeaderBoardCall()
    {
    }


   	public void ConnectEstablish()
	{
		OpenNativeWebView(EstablishURL);

        RiverServer.Instance.LogEvent("establish" , "touched");
	}


    public void IAPRestore()
    {
       
    }

    public void ContactUs()
    {
        string sMail = "support@studio.example";
        string subject = MyEscapeURL("FEEDBACK/SUGGESTION");

        // The body carries device model, OS, app version and user id so that feedback can be
        // matched to a player and device.
        StringBuilder sb = new StringBuilder();
        sb.Append("________");
        sb.Append("\n\nPlease Do Not Modify This\n\n");
        sb.Append("Title: ");
        sb.Append( NameTitle );
        sb.Append("\n\n");
        sb.Append("Model: ");
        sb.Append(SystemInfo.deviceModel);
        sb.Append("\n\n");
        sb.Append("OS: ");
        sb.Append(SystemInfo.operatingSystem);
        sb.Append("\n\n");
        sb.Append("Version: ");
        sb.Append(Application.version);
        sb.Append("\n\n");
        sb.Append("GID: ");
        sb.Append(CognitoManager.Instance.GetUserID());
        sb.Append("\n\n");
        sb.Append("Please Enter your message here\n\n");

        string sInfo = MyEscapeURL(sb.ToString());

        Application.OpenURL("mailto:" + sMail + "?subject=" + subject + "&body=" + sInfo);
    }


    private string MyEscapeURL(string url) 
     { 
         return WWW.EscapeURL(url).Replace("+", "%20");
     } 


	public void ConnectMoreGame(GameObject obj)
	{
        // A tapped object whose name has no entry does nothing and logs nothing; a known one opens
        // its store page with tracking parameters, using its name as the campaign.
        if( UrlGames.ContainsKey( obj.name ) ) {
            StringBuilder sb = new StringBuilder();
            sb.Append("https://play.google.com/store/apps/details?id=");
            sb.Append( UrlGames[obj.name] );
            sb.Append("&utm_source="); 
            sb.Append(Application.bundleIdentifier);
            sb.Append("&utm_medium="); 
            sb.Append("inapp");
            sb.Append("&utm_content="); 
            sb.Append("moregamelink");
            sb.Append("&utm_campaign="); 
            sb.Append(obj.name);

            OpenNativeWebView(sb.ToString());

            RiverServer.Instance.LogEvent("moregames" , "touched");
        }
	}
}
