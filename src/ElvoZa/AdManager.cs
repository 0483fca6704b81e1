/*
 * Wraps the Tapdaq ads SDK in one component that loads, shows and hides banner, interstitial,
 * video and rewarded video ads under the "default" tag, and passes results to callers through
 * Action fields. Start subscribes to the SDK callbacks and calls Init; once the config loads,
 * every ad kind is requested, and each close reloads that kind. Ad removal is a serialized
 * RemoveAdModel in PlayerPrefs that IsAdsRemoved rereads on every call, and every show method
 * except the rewarded one checks it first. A pause timestamp in PlayerPrefs lets a resume after
 * more than 30 seconds show the ad type named in GameSettings.
 */
using System;
using Tapdaq;
using UnityEngine;

namespace ElvoZa
{
    /// <summary>
    /// Ad manager.
    /// Using TAPDAQ ads service
    /// </summary>
    public class AdManager : Singleton<AdManager>
    {
        /// <summary>
        /// PlayerPrefs key for the serialized RemoveAdModel; RemoveAds writes it and IsAdsRemoved
        /// reads it.
        /// </summary>
        private const string AD_REMOVED_KEY = "ELVOZA_AD_REMOVED_KEY";
        /// <summary>
        /// PlayerPrefs key for the pause moment stored as DateTime.ToBinary text; ShowVideo and
        /// ShowRewardVideo delete it, so the resume that follows them finds no timestamp and shows
        /// no pause ad.
        /// </summary>
        private const string AD_PAUSE_APP_KEY = "AD_PAUSE_APP_KEY";
        /// <summary>
        /// The comparison against this is strict, so a pause of exactly 30 seconds shows no ad.
        /// </summary>
        private const float TIME_PAUSE_APP_TO_SHOW_AD = 30f;

        /// <summary>
        /// Fired after the removal is saved and the banner is hidden; an exception thrown by a
        /// handler is caught and logged in RemoveAds.
        /// </summary>
        public Action OnAdRemoved;
        public Action OnRewardedVideoAvailable;
        /// <summary>
        /// Receives the reward's validity flag, or false at once when no rewarded video was ready.
        /// </summary>
        public Action<bool> OnShowRewardVideoFinished;
        /// <summary>
        /// Fired when a video closes, or at once when none was ready, so a caller waiting on it
        /// gets a callback in both cases.
        /// </summary>
        public Action OnShowVideoFinished;
        /// <summary>
        /// Fired when an interstitial closes, or at once when none was ready.
        /// </summary>
        public Action OnShowInterstitialFinish;

        /// <summary>
        /// Rereads and deserializes the stored model on each access. FOREVER returns true. SHORT
        /// returns true only while the stored end time is still ahead. An empty value, a null model
        /// or any other type returns false.
        /// </summary>
        public bool IsAdsRemoved
        {
            get
            {
                var ads_removed = PlayerPrefs.GetString(AD_REMOVED_KEY, string.Empty);
                if (!string.IsNullOrEmpty(ads_removed))
                {
                    var model = CommonUtils.DeserializeObject<RemoveAdModel>(ads_removed);
                    if (model == null) return false;

                    if (model.Type == "FOREVER")
                    {
                        Debug.Log("REMOVE ADS FOREVER");
                        return true;//Remove ever
                    }
                    if (model.Type == "SHORT")
                    {
                        Debug.Log("REMOVE ADS SHORT TIME");
                        var to = DateTime.FromBinary(Convert.ToInt64(model.To));  // This will be the original DateTime object
                        // Example: RemoveAdsShortTime(30) at 12:00 stores 12:30; at 12:10 this
                        // gives -1200 seconds, so ads stay removed until 12:30.
                        var remove_ads_time_remaining = DateTime.Now.Subtract(to).TotalSeconds;
                        return (remove_ads_time_remaining < 0);//NOTE: Because less than 0 => remaining time has not come = NOT POSSIBLE TO SHOW ADS IN HERE           
                    }
                    //NOTE: else MAYBE it's expired, so no reason to return true
                }
                return false;
            }
        }

        public bool IsRewardedAvailable
        {
            get
            {
                // Asks the SDK directly, so the answer reflects the current load state rather than
                // a cached flag.
                return Tapdaq.AdManager.IsRewardedVideoReady("default");
            }
        }

        #region UNITY DEFAUT METHOD

        /// <summary>
        /// The handlers are attached before Init, so callbacks raised during or after
        /// initialization reach them.
        /// </summary>
        void Start()
        {
            //Setup Callbacks
            TDCallbacks.TapdaqConfigLoaded += HandleOn_ConfigLoaded;
            TDCallbacks.RewardVideoValidated += HandleOn_RewardVideoValidated;
            TDCallbacks.AdAvailable += HandleOn_AdAvailable;
            TDCallbacks.AdClosed += HandleOn_AdClosed;
            //Notes please refer to documentation for more callbacks available to subscribe to https://github.com/Tapdaq/tapdaq-android-sdk/wiki/Unity-SDK-Integration#state-callbacks----
            Tapdaq.AdManager.Init();
        }

        /// <summary>
        /// Runs once the SDK config has loaded. It requests a smart banner and preloads one
        /// interstitial, one video and one rewarded video under the same tag the show methods use.
        /// </summary>
        void HandleOn_ConfigLoaded()
        {
            Tapdaq.AdManager.RequestBanner(TDMBannerSize.SMART);
            Tapdaq.AdManager.LoadInterstitial("default");//NOTE: USING default TAGs here
            Tapdaq.AdManager.LoadVideo("default");
            Tapdaq.AdManager.LoadRewardedVideo("default");
        }

        void OnApplicationPause(bool isPause)
        {
            HandleOn_AppPause(isPause);
        }

        #endregion

        #region REMOVE ADS
        /// <summary>
        /// Stores a SHORT removal ending the given number of minutes from now; IsAdsRemoved
        /// compares against that moment, so the removal lapses by itself.
        /// </summary>
        public void RemoveAdsShortTime(int minutes)
        {
            RemoveAds(new RemoveAdModel()
            {
                Type = "SHORT",
                To = DateTime.Now.AddMinutes(minutes).ToBinary().ToString()
            });
        }

        /// <summary>
        /// For FOREVER, IsAdsRemoved never reads To, so the date ten years ahead has no effect on
        /// the result.
        /// </summary>
        public void RemoveAdsForever()
        {
            RemoveAds(new RemoveAdModel()
            {
                Type = "FOREVER",
                To = DateTime.Now.AddYears(10).ToBinary().ToString()
            });
        }

        /// <summary>
        /// Saves before touching the SDK, so the removal persists even if hiding the banner or the
        /// callback throws.
        /// </summary>
        private void RemoveAds(RemoveAdModel md)
        {
            PlayerPrefs.SetString(AD_REMOVED_KEY, md.SerializeObject());
            PlayerPrefs.Save();
            try
            {
                Tapdaq.AdManager.HideBanner();
                if (OnAdRemoved != null) OnAdRemoved();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Type holds FOREVER or SHORT; To holds DateTime.ToBinary written as decimal text.
        /// </summary>
        public class RemoveAdModel
        {
            public string Type;
            public string To;
        }
        #endregion

        /// <summary>
        /// Raises the on App pause event Called after OnApplicationPause()                 
        /// Purpose: Every time app start again from PAUSE => Show an ADs (maybe Video Interstital)
        /// NOTE: Donot show Ad for removed-all-ads user
        /// NOTE: When restart the app (isPause==false), check how long the app has been paused for since the pause event.
        /// If larger than 30s will show ADS (Rewarded video or Banner or InterstitialVideo or InterstitialImage) 
        /// </summary>
        /// <param name="isPause">If set to <c>true</c> is pause.</param>
        public void HandleOn_AppPause(bool isPause)
        {
            // With ads removed, nothing is stored or shown, so no pause timestamp exists for these
            // users.
            if (IsAdsRemoved)
            {
                return;
            }

            if (isPause)
            {
                PlayerPrefs.SetString(AD_PAUSE_APP_KEY, DateTime.Now.ToBinary().ToString());
                PlayerPrefs.Save();
            }
            else
            {
                var pausedDate = PlayerPrefs.GetString(AD_PAUSE_APP_KEY, string.Empty);
                // A missing timestamp falls back to now, which gives a gap of about zero and no
                // ad.
                var from = !string.IsNullOrEmpty(pausedDate) ? DateTime.FromBinary(Convert.ToInt64(pausedDate)) : DateTime.Now;
                // Example: a 45-second pause gives 45 > 30 and shows an ad. A 20-second pause
                // shows none and leaves the key in place until the next pause overwrites it.
                if (DateTime.Now.Subtract(from).TotalSeconds > TIME_PAUSE_APP_TO_SHOW_AD)
                {
                    Debug.Log("App paused for larger than 30s => show " + GameSettings.SharedInstance.PauseGameAdType);
                    ShowAds(GameSettings.SharedInstance.PauseGameAdType);
                    // Deleting the key keeps a later resume from measuring against the same pause
                    // moment.
                    PlayerPrefs.DeleteKey(AD_PAUSE_APP_KEY);

                    AnalyticsManager.SharedInstance.TrackShowAd(GameSettings.SharedInstance.PauseGameAdType, "UNPAUSE");
                }
            }
        }

        #region SHOW ADS

        public void ShowVideo()
        {
            if (IsAdsRemoved)
            {
                return;
            }
            PlayerPrefs.DeleteKey(AD_PAUSE_APP_KEY);
            if (Tapdaq.AdManager.IsVideoReady("default"))
            {
                Tapdaq.AdManager.ShowVideo("default");
            }
            else
            {
                Tapdaq.AdManager.LoadVideo("default");//NOTE: LOAD VIDEO NEXT  TIME AVAILABLE
                if (OnShowVideoFinished != null) OnShowVideoFinished();
            }
        }

        /// <summary>
        /// Unlike the other show methods, this does not check IsAdsRemoved, so rewarded videos stay
        /// available after removal. Its result arrives through HandleOn_RewardVideoValidated, not
        /// through the close handler.
        /// </summary>
        public void ShowRewardVideo()
        {
            PlayerPrefs.DeleteKey(AD_PAUSE_APP_KEY);
            if (Tapdaq.AdManager.IsRewardedVideoReady("default"))
            {
                Tapdaq.AdManager.ShowRewardVideo("default", null);
            }
            else
            {
                Tapdaq.AdManager.LoadRewardedVideo("default");
                if (OnShowRewardVideoFinished != null) OnShowRewardVideoFinished(false);
            }
        }

        public void ShowInterstitial()
        {
            if (IsAdsRemoved)
            {
                return;
            }
            if (Tapdaq.AdManager.IsInterstitialReady("default"))
            {
                Tapdaq.AdManager.ShowInterstitial("default");
            }
            else
            {
                Tapdaq.AdManager.LoadInterstitial("default");//NOTE: LOAD INTERSTITIAL NEXT  TIME AVAILABLE
                if (OnShowInterstitialFinish != null) OnShowInterstitialFinish();
            }
        }

        /// <summary>
        /// Shows the banner at the top without checking readiness; ShowBannerWhenAvailable is the
        /// variant that waits for a banner to load.
        /// </summary>
        public void ShowBannerImediately()
        {
            if (IsAdsRemoved)
            {
                return;
            }
            Tapdaq.AdManager.ShowBanner(TDBannerPosition.TOP);
        }

        public void ShowBannerWhenAvailable()
        {
            if (IsAdsRemoved)
            {
                return;
            }
            if (Tapdaq.AdManager.IsBannerReady())
            {
                Tapdaq.AdManager.ShowBanner(TDBannerPosition.TOP);
            }
            else
            {
                // Stays set until HandleOn_AdAvailable sees a banner or HideBanner clears it.
                isShowBannerWhenAvailable = true;
            }
        }

        public void HideBanner()
        {
            // Clearing the flag stops a pending banner from appearing after the caller has hidden
            // it.
            isShowBannerWhenAvailable = false;
            Tapdaq.AdManager.HideBanner();
        }

        /// <summary>
        /// Maps the ad type strings used by GameSettings to the show methods; any other value does
        /// nothing.
        /// </summary>
        public void ShowAds(string adType)
        {
            switch (adType)
            {
                case "BANNER":
                    ShowBannerImediately();
                    break;

                case "INTERSTITIAL":
                    ShowInterstitial();
                    break;

                case "VIDEO_INTERSTITIAL":
                    ShowVideo();
                    break;

                case "REWARDED_VIDEO":
                    ShowRewardVideo();
                    break;
            }
        }
        #endregion

        #region CALL BACKS

        private bool isShowBannerWhenAvailable = false;
        /// <summary>
        /// Reloads the closed kind at once so it is ready for the next show. A rewarded close fires
        /// no callback here because the reward result comes from validation, and banner closes are
        /// ignored.
        /// </summary>
        private void HandleOn_AdClosed(TDAdEvent e)
        {
            Debug.Log("-------------------AD CLOSED::" + e.adType + "-------------------");
            if (e.IsVideoEvent())
            {
                if (OnShowVideoFinished != null) OnShowVideoFinished();
                Tapdaq.AdManager.LoadVideo("default");//NOTE: After closing ads => always loading ads as soon as possible
            }
            else if (e.IsRewardedVideoEvent())
            {
                Tapdaq.AdManager.LoadRewardedVideo("default");
            }
            else if (e.IsInterstitialEvent())
            {
                if (OnShowInterstitialFinish != null) OnShowInterstitialFinish();
                Tapdaq.AdManager.LoadInterstitial("default");
            }
        }

        void HandleOn_AdAvailable(TDAdEvent e)
        {
            if (e.IsBannerEvent())
            {
                Debug.Log("-------------------OnAdAvailable::BANNER-------------------");
                if (isShowBannerWhenAvailable)
                {
                    isShowBannerWhenAvailable = false;
                    // Goes through ShowBannerImediately, so a removal made while waiting still
                    // blocks the banner.
                    ShowBannerImediately();
                }
            }
            else if (e.IsVideoEvent())
            {
                Debug.Log("-------------------OnAdAvailable::VIDEO-------------------");
            }
            else if (e.IsRewardedVideoEvent())
            {
                Debug.Log("-------------------OnAdAvailable::REWARDED VIDEO-------------------");
                if (OnRewardedVideoAvailable != null) OnRewardedVideoAvailable();
            }
            else if (e.IsInterstitialEvent())
            {
                Debug.Log("-------------------OnAdAvailable::INTERSTITIAL-------------------");
            }
        }

        void HandleOn_RewardVideoValidated(TDVideoReward videoReward)
        {
            Debug.Log("-------------------I GOT " + videoReward.RewardAmount + " OF " + videoReward.RewardName + "-------------------");
            // Passes the SDK's own validity flag, so an invalid reward reaches callers as false.
            if (OnShowRewardVideoFinished != null) OnShowRewardVideoFinished(videoReward.RewardValid);
        }

        #endregion
    }
}
