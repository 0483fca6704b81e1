// Stand-in for Tapdaq, the ad service (it can't be had here). Loads fill at once (unless Fill is
// false), shows end at once; each step prints "[Ads] ...".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tapdaq
{
    public enum TDMBannerSize { SMART }
    public enum TDBannerPosition { TOP }

    public class TDAdEvent
    {
        public string adType;

        public TDAdEvent(string adType)
        {
            this.adType = adType;
        }

        public bool IsBannerEvent() { return adType == "BANNER"; }
        public bool IsVideoEvent() { return adType == "VIDEO"; }
        public bool IsRewardedVideoEvent() { return adType == "REWARD_AD"; }
        public bool IsInterstitialEvent() { return adType == "INTERSTITIAL"; }
    }

    public class TDVideoReward
    {
        public string RewardName;
        public int RewardAmount;
        public bool RewardValid;
    }

    public static class TDCallbacks
    {
        public static event Action TapdaqConfigLoaded;
        public static event Action<TDVideoReward> RewardVideoValidated;
        public static event Action<TDAdEvent> AdAvailable;
        public static event Action<TDAdEvent> AdClosed;

        static TDCallbacks()
        {
            EngineHost.OnReset += () =>
            {
                TapdaqConfigLoaded = null;
                RewardVideoValidated = null;
                AdAvailable = null;
                AdClosed = null;
            };
        }

        internal static void RaiseConfigLoaded() { TapdaqConfigLoaded?.Invoke(); }
        internal static void RaiseRewardVideoValidated(TDVideoReward reward) { RewardVideoValidated?.Invoke(reward); }
        internal static void RaiseAdAvailable(TDAdEvent e) { AdAvailable?.Invoke(e); }
        internal static void RaiseAdClosed(TDAdEvent e) { AdClosed?.Invoke(e); }
    }

    public static class AdManager
    {
        // False: loads find no ad, so nothing becomes ready.
        public static bool Fill = true;

        // Ready placements, as "TYPE:tag".
        static readonly HashSet<string> ready = new HashSet<string>();

        static AdManager()
        {
            EngineHost.OnReset += () => { ready.Clear(); Fill = true; };
        }

        public static void Init()
        {
            Debug.Log("[Ads] Init");
            TDCallbacks.RaiseConfigLoaded();
        }

        static void Load(string adType, string tag)
        {
            if (!Fill)
            {
                Debug.Log("[Ads] Load " + adType + " " + tag + ": no fill");
                return;
            }
            Debug.Log("[Ads] Load " + adType + " " + tag + ": ready");
            ready.Add(adType + ":" + tag);
            TDCallbacks.RaiseAdAvailable(new TDAdEvent(adType));
        }

        // Uses the placement up; false (and nothing shown) when it was not ready.
        static bool Show(string adType, string tag)
        {
            if (!ready.Remove(adType + ":" + tag))
            {
                Debug.Log("[Ads] Show " + adType + " " + tag + ": not ready");
                return false;
            }
            Debug.Log("[Ads] Show " + adType + " " + tag);
            return true;
        }

        static bool IsReady(string adType, string tag) { return ready.Contains(adType + ":" + tag); }

        public static void RequestBanner(TDMBannerSize size)
        {
            Debug.Log("[Ads] Request banner " + size);
            Load("BANNER", "default");
        }

        public static void LoadInterstitial(string tag) { Load("INTERSTITIAL", tag); }
        public static void LoadVideo(string tag) { Load("VIDEO", tag); }
        public static void LoadRewardedVideo(string tag) { Load("REWARD_AD", tag); }

        public static bool IsBannerReady() { return IsReady("BANNER", "default"); }
        public static bool IsInterstitialReady(string tag) { return IsReady("INTERSTITIAL", tag); }
        public static bool IsVideoReady(string tag) { return IsReady("VIDEO", tag); }
        public static bool IsRewardedVideoReady(string tag) { return IsReady("REWARD_AD", tag); }

        public static void ShowInterstitial(string tag)
        {
            if (Show("INTERSTITIAL", tag)) TDCallbacks.RaiseAdClosed(new TDAdEvent("INTERSTITIAL"));
        }

        public static void ShowVideo(string tag)
        {
            if (Show("VIDEO", tag)) TDCallbacks.RaiseAdClosed(new TDAdEvent("VIDEO"));
        }

        /// <summary>
        /// hashedUserId is ignored and the reward is always one valid "reward", whereas Tapdaq
        /// reports the reward set up for the placement.
        /// </summary>
        public static void ShowRewardVideo(string tag, string hashedUserId)
        {
            if (!Show("REWARD_AD", tag)) return;
            TDCallbacks.RaiseRewardVideoValidated(new TDVideoReward { RewardName = "reward", RewardAmount = 1, RewardValid = true });
            TDCallbacks.RaiseAdClosed(new TDAdEvent("REWARD_AD"));
        }

        // The banner stays loaded while shown, so it can be shown again after a hide.
        public static void ShowBanner(TDBannerPosition position)
        {
            Debug.Log(IsBannerReady() ? "[Ads] Show banner at " + position : "[Ads] Show banner at " + position + ": not ready");
        }

        public static void HideBanner()
        {
            Debug.Log("[Ads] Hide banner");
        }
    }
}
