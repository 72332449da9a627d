/*
 * Drives an AdMob banner at the bottom of the screen and an interstitial shown on every fourth
 * request, and returns early from the public entry points when running a debug build. The banner
 * is created on the first Show call, and its load handler marks it showing and displays it; Hide
 * and Destory destroy it, so the next Show builds a new one. The interstitial is preloaded at
 * construction and reloaded after each close. bAdInterDirectShow tells the load handler whether to
 * show it at once. Clicks on either ad are logged through RiverServer.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class GoogleAdmob : Singleton<GoogleAdmob> {

    private BannerView bannerView;

    /// 전면광고용
    private InterstitialAd interstitial;
	
    /// <summary>
    /// Set when a banner finishes loading and cleared when it is destroyed; Show only calls
    /// bannerView.Show while this is false.
    /// </summary>
    bool bAdShowing = false;
    /// <summary>
    /// Read by HandleInterstitialLoaded: true shows the interstitial as soon as it loads, false
    /// only preloads it.
    /// </summary>
    bool bAdInterDirectShow = false;

    private int CountInterstitial = 0;

    public GoogleAdmob()
    {
        // Debug builds skip the preload, matching the early returns in the other methods.
        if(!Debug.isDebugBuild)
        {
            if(interstitial == null)
                RequestInterstitial(false);
        }
    }

    public void Show()
    {
        if(Debug.isDebugBuild)
            return;

        if( bannerView == null )
        {
            RequestBanner();
        }
        else
        {
            if(!bAdShowing)
                bannerView.Show();
        }
    }

    public void Hide()
    {
        if(Debug.isDebugBuild)
            return;

        if( bannerView != null )
        {
            // The banner is destroyed rather than hidden, so the next Show builds and loads a
            // fresh one.
            bannerView.Destroy();
            bannerView = null;
        }

        bAdShowing = false;
    }

    public void Destory()
    {
        if( Debug.isDebugBuild )
            return;

        if( bannerView != null )
        {
            bannerView.Destroy();
            bannerView = null;
        }
        
        bAdShowing = false;
    }

    public void ShowInterstitial()
    {
        if(Debug.isDebugBuild)
            return;

        RiverLogger.Log("CountInterstitial = " + CountInterstitial);
        CountInterstitial++;
        // Calls one to three only count up; the fourth resets the count to 0 and shows an ad, so
        // ads appear on calls 4, 8, 12 and so on.
        if(CountInterstitial > 3)
        {
            CountInterstitial = 0;

            // With no interstitial loaded yet, one is requested and shown when it loads.
            if( interstitial == null || !interstitial.IsLoaded() )
                RequestInterstitial( true );
            else
            {
                interstitial.Show();
            }
        }
    }

    public void HideInterstitial()
    {
        if( Debug.isDebugBuild )
            return;

        if(interstitial != null)
            interstitial.Destroy();
        interstitial = null;
    }

    public void ShowWithSize( int width, int height )
    {
        // Has no debug-build check of its own; RequestBanner returns early in debug builds, so
        // nothing is created there.
        if( bannerView == null )
        {
            RequestBanner();
        }
        else
        {
            if(!bAdShowing)
                bannerView.Show();
        }
    }

    private void RequestBanner()
    {
        if(Debug.isDebugBuild)
            return;

        string adUnitId = "YOUR_ADMOB_BANNER_AD_UNIT_ID";

        // A bottom-anchored SmartBanner; the load handler displays it, and leaving the app through
        // it is logged as a touch.
        bannerView = new BannerView (adUnitId, AdSize.SmartBanner, AdPosition.Bottom);
        bannerView.OnAdLoaded += HandleAdLoaded;
        bannerView.OnAdLeavingApplication += HandleBannerClick;

        AdRequest request = createAdRequest();
        bannerView.LoadAd (request);
    }

    private AdRequest createAdRequest()
    {
        AdRequest request = new AdRequest.Builder().Build();
        return request;
    }

    private void HandleAdLoaded(object sender, EventArgs args)
    {
        // The flag is set before Show so that later Show calls do not call bannerView.Show again
        // while it is displayed.
        bAdShowing = true;
        if(bannerView != null)
            bannerView.Show();
    }


    private void RequestInterstitial( bool bDirectShow )
    {
        if(Debug.isDebugBuild)
            return;

        string adUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

        // Reuses an existing instance, so the event handlers are attached only once per
        // InterstitialAd object.
        if( interstitial == null )
        {
            interstitial = new InterstitialAd(adUnitId);
            interstitial.OnAdLoaded += HandleInterstitialLoaded;
            interstitial.OnAdClosed += HandleInterstitialClosing;
            interstitial.OnAdLeavingApplication += HandleInterstitialClick;
        }

        RiverLogger.Log("RequestInterstitial:interstitial.IsLoaded() = " + interstitial.IsLoaded());
        // An already loaded ad is not requested again, so a preloaded ad is kept until it is
        // shown.
        if(!interstitial.IsLoaded())
            interstitial.LoadAd(createAdRequest());

        bAdInterDirectShow = bDirectShow;
    }

    private void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        RiverLogger.Log("HandleInterstitialLoaded");
        // A preloaded ad, where the flag is false, stays hidden until the fourth ShowInterstitial
        // call shows it.
        if( interstitial != null && bAdInterDirectShow )
            interstitial.Show();
    }

    private void HandleInterstitialClosing(object sender, EventArgs args)
    {
        // A shown interstitial cannot load again: it is destroyed, and the next ad is preloaded
        // without showing it, ready for the next fourth call.
        HideInterstitial();
        RequestInterstitial( false );
    }

    private void HandleBannerClick(object sender, EventArgs args)
    {
        // Both click handlers only log an event and do not change any ad state.
        RiverServer.Instance.LogEvent("admob", "touched", "banner");
    }

    private void HandleInterstitialClick(object sender, EventArgs args)
    {
        RiverServer.Instance.LogEvent("admob", "touched", "interstitial");
    }
}
