using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using ElvoZa;

/// <summary>
/// SharedInstance is set in Awake, so it is null before any Awake and the last instance to wake
/// wins.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager SharedInstance;

    void Awake()
    {
        SharedInstance = this;
    }

    public void TrackUIAction(string actionName, string parameter)
    {
        var parameters = GetDefaultParameters();
        // actionName becomes the parameter key. A name equal to VERSION or PLATFORM makes
        // Dictionary.Add throw.
        parameters.Add(actionName, parameter);
        Analytics.CustomEvent("UI_ACTION", parameters);
    }

    /// <summary>
    /// Tracks the shop action. (BUY OR ERROR OR SHOW ACTION)
    /// </summary>
    /// <param name="shopItem">Shop item.</param>
    /// <param name="action">Action.</param>
    /// <param name="price">Product price.</param>
    public void TrackShopAction(string shopItem, string action, string price)
    {
        var parameters = GetDefaultParameters();
        parameters.Add("SHOP_ITEM", shopItem);
        parameters.Add("ACTION", action);
        parameters.Add("PRICE", price);
        Analytics.CustomEvent("SHOP_ACTION", parameters);
    }

    /// <summary>
    /// Tracks the collection progress. 
    /// Gets called When an collection gets unlocked. Means this event gets called each time a cell in a collection gets unlocked.
    /// + Unlock this cell through level finishing
    /// + Unlock this cell through purchase
    /// + Unlock this cell through unlock all 
    /// </summary>
    /// <param name="collectionId">Collection type.</param>
    /// <param name="levelId">Level identifier.</param>
    public void TrackCollectionProgress(int collectionId, int levelId)
    {
        var parameters = GetDefaultParameters();
        parameters.Add("COLLECTION_ID", collectionId);
        parameters.Add("LEVEL_ID", levelId);
        Analytics.CustomEvent("COLLECTION_PROGRESS", parameters);
    }

    /// <summary>
    /// Tracks the collection action. (cell swipe, unlock all, get more rewards)
    /// </summary>
    /// <param name="collectionId">Collection identifier.</param>
    /// <param name="collectionAction">Collection action.</param>
    public void TrackCollectionAction(int collectionId, string collectionAction)
    {
        var parameters = GetDefaultParameters();
        parameters.Add("COLLECTION_ID", collectionId);
        parameters.Add("ACTION", collectionAction);
        Analytics.CustomEvent("COLLECTION_ACTION", parameters);
    }

    /// <summary>
    /// Tracks the level played. 
    /// </summary>
    public void TrackLevelPlayed()
    {
        // Total plays across sessions, starting at 1. Written without PlayerPrefs.Save.
        var count = PlayerPrefs.GetInt("GAME_LEVELS_PLAYED", 0);
        count++;
        PlayerPrefs.SetInt("GAME_LEVELS_PLAYED", count);

        var parameters = GetDefaultParameters();
        parameters.Add("COUNT", count);
        Analytics.CustomEvent("LEVELS_PLAYED", parameters);
    }

    /// <summary>
    /// This event measures ad performance. Show count => Track to PlayerPrefs first
    /// </summary>
    /// <param name="adType">Ad type.</param>
    public void TrackShowAd(string adType, string showAdFrom)
    {
        // Per-type show counts are kept as a serialized dictionary. Example: two BANNER shows,
        // then one INTERSTITIAL, give {"BANNER":2,"INTERSTITIAL":1}.
        string data = PlayerPrefs.GetString("GAME_SHOW_AD_COUNT_TRACKING");

        var model = new Dictionary<string, int>();
        if (!string.IsNullOrEmpty(data))
        {
            model = CommonUtils.DeserializeObject<Dictionary<string, int>>(data);
        }

        if (!model.ContainsKey(adType))
        {
            model.Add(adType, 0);
        }
        // Incremented before sending, so the first show of a type reports COUNT 1.
        model[adType]++;

        data = model.SerializeObject();
        PlayerPrefs.SetString("GAME_SHOW_AD_COUNT_TRACKING", data);

        var parameters = GetDefaultParameters();
        parameters.Add("TYPE", adType);
        parameters.Add("FROM", showAdFrom);
        parameters.Add("COUNT", model[adType]);
        Analytics.CustomEvent("SHOW_AD", parameters);
    }

    public void TrackShowFreeGift(string freeGiftAction, int percent)
    {
        var parameters = GetDefaultParameters();
        parameters.Add("ACTION", freeGiftAction);
        parameters.Add("PERCENT", percent);
        Analytics.CustomEvent("END_GAME_FREE_GIFT", parameters);
    }

    public void TrackSubscripePremium(string from, string status, string price, string rewards)
    {
        var parameters = GetDefaultParameters();
        parameters.Add("FROM", from);//From: END_GAME/GET_POINT/SHOP
        parameters.Add("STATUS", status);//BUY/ERROR/SHOW
        parameters.Add("PRICE", price);
        parameters.Add("REWARDS", rewards);//Eg: Remove Ad: 5M, REBORN: 12, ...
        Analytics.CustomEvent("SUBSCRIPE_PREMIUM", parameters);
    }

    private Dictionary<string, object> GetDefaultParameters()
    {
        var parameters = new Dictionary<string, object>();
        // Always reports Android, whatever the device.
        var platform = "Android";
        parameters.Add("VERSION", Application.version);
        parameters.Add("PLATFORM", platform);
        return parameters;
    }
}
