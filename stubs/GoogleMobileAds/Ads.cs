// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): no network; LoadAd raises OnAdLoaded on the
// next frame, Show/Destroy keep their state in public fields and print one line. A shown
// interstitial is closed by the player on the frame after it is shown (OnAdClosed). Click (tests
// only) is the player tapping the ad, which leaves the application (OnAdLeavingApplication).
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    static class NextFrame
    {
        static int generation;
        static NextFrame() { Player.OnReset += () => generation++; }

        public static void Run(Action a)
        {
            int g = generation;
            Action h = null;
            h = () => { Player.TweenUpdate -= h; if (g == generation) a(); };
            Player.TweenUpdate += h;
        }
    }

    // What both kinds of ad share: loading on the next frame, the loaded/destroyed state, the click.
    public abstract class Ad
    {
        public bool loaded, destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request)
        {
            NextFrame.Run(() =>
            {
                if (destroyed) return;
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Click() => OnAdLeavingApplication?.Invoke(this, EventArgs.Empty);
    }

    public class BannerView : Ad
    {
        public readonly AdPosition position;
        public bool showing;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.position = position; }

        public void Show()
        {
            if (destroyed || showing) return;
            showing = true;
            Debug.Log("Ad: banner shown at the " + position.ToString().ToLowerInvariant());
        }

        public void Destroy()
        {
            if (showing) Debug.Log("Ad: banner removed");
            showing = false;
            destroyed = true;
        }
    }

    public class InterstitialAd : Ad
    {
        public int shownCount;

        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { }

        public bool IsLoaded() => loaded && !destroyed;

        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            shownCount++;
            Debug.Log("Ad: interstitial shown");
            NextFrame.Run(() => { if (!destroyed) OnAdClosed?.Invoke(this, EventArgs.Empty); });
        }

        public void Destroy()
        {
            loaded = false;
            destroyed = true;
        }
    }
}
