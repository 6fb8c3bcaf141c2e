// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): ads that load and close on later engine frames, printing each event.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>Switches and frame queue of the stand-in (not part of the real SDK).</summary>
    public static class AdsStandIn
    {
        /// <summary>Tests: while true, every load answers OnAdFailedToLoad("No fill"). Reset at boot.</summary>
        public static bool FailLoads;

        // Ad objects live as long as the process (the game keeps them in statics), so pending
        // answers survive a boot and arrive on the new boot's frames.
        static readonly NextFrame _next = new NextFrame(true);

        static AdsStandIn()
        {
            Engine.Booting += () => FailLoads = false;
        }

        internal static void Later(Action action) => _next.Later(action);

        internal static void Print(string text) => Debug.Log("Ads: " + text);
    }

    /// <summary>What the ad types share: a load answered on the next frame.</summary>
    public abstract class StandInAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        protected readonly string Kind;
        protected bool Loaded, Destroyed;
        int _requests; // a newer request supersedes an older pending one

        protected StandInAd(string kind) { Kind = kind; }

        public bool IsLoaded() => Loaded && !Destroyed;

        public virtual void Destroy()
        {
            Destroyed = true;
            Loaded = false;
            AdsStandIn.Print(Kind + " destroyed");
        }

        protected void Load(AdRequest request, string adUnitId)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (Destroyed) return;
            var id = ++_requests;
            AdsStandIn.Print(Kind + " load requested (" + adUnitId + ")");
            // This stub answers every load on a later frame with success unless FailLoads is set,
            // while the real SDK's answer depends on the network and on ad inventory.
            AdsStandIn.Later(() =>
            {
                if (Destroyed || id != _requests) return;
                if (AdsStandIn.FailLoads)
                {
                    Loaded = false;
                    AdsStandIn.Print(Kind + " failed to load: No fill");
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                    return;
                }
                Loaded = true;
                AdsStandIn.Print(Kind + " loaded");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>Show of a full-screen ad: opens now (it is used up), closes on a later frame.</summary>
        protected bool Open()
        {
            if (!IsLoaded())
            {
                AdsStandIn.Print(Kind + " not ready, not shown");
                return false;
            }
            Loaded = false;
            AdsStandIn.Print(Kind + " shown");
            return true;
        }

        protected void Close()
        {
            AdsStandIn.Print(Kind + " closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BannerView : StandInAd
    {
        readonly string _adUnitId;
        bool _visible = true;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base("banner")
        {
            _adUnitId = adUnitId;
            AdsStandIn.Print($"banner {adSize.Width}x{adSize.Height} created at {position}");
        }

        public BannerView(string adUnitId, AdSize adSize, int x, int y) : base("banner")
        {
            _adUnitId = adUnitId;
            AdsStandIn.Print($"banner {adSize.Width}x{adSize.Height} created at ({x}, {y})");
        }

        public void LoadAd(AdRequest request) => Load(request, _adUnitId);
        public void Show() => SetVisible(true);
        public void Hide() => SetVisible(false);

        public override void Destroy()
        {
            SetVisible(false);
            base.Destroy();
        }

        void SetVisible(bool visible)
        {
            if (Destroyed) return;
            if (_visible == visible) return;
            _visible = visible;
            AdsStandIn.Print("banner " + (visible ? "shown" : "hidden"));
        }
    }

    public class InterstitialAd : StandInAd
    {
        readonly string _adUnitId;

        public InterstitialAd(string adUnitId) : base("interstitial") { _adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) => Load(request, _adUnitId);

        public void Show()
        {
            if (Open()) AdsStandIn.Later(Close);
        }
    }

    public class RewardBasedVideoAd : StandInAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded;

        RewardBasedVideoAd() : base("rewarded video") { }

        public void LoadAd(AdRequest request, string adUnitId) => Load(request, adUnitId);

        /// <summary>Opens now; on a later frame pays the reward, then closes.</summary>
        public void Show()
        {
            if (!Open()) return;
            AdsStandIn.Later(() =>
            {
                // This stub always pays a fixed reward of one of type "reward", while the real SDK
                // pays the amount and type set for the ad unit.
                var reward = new Reward { Type = "reward", Amount = 1 };
                AdsStandIn.Print($"rewarded video paid {reward.Amount} {reward.Type}");
                OnAdRewarded?.Invoke(this, reward);
                Close();
            });
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            readonly AdRequest _request = new AdRequest();

            /// <summary>
            /// This stub ignores the device id and builds an empty request, while the real builder
            /// records test devices so that their requests get test ads.
            /// </summary>
            public Builder AddTestDevice(string deviceId) => this;

            public AdRequest Build() => _request;
        }
    }

    public class AdSize
    {
        public static readonly AdSize MediumRectangle = new AdSize(300, 250);

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
