/*
 * Runs the shop popup: it fills its item views from GameSettings product data, pauses the game
 * while open and handles each buy click by Id. Two Ids are paid for with a rewarded video, one
 * giving coins and one removing ads for a while. Any other Id goes through IAPManager, and a
 * successful purchase also removes ads for good. Coin rewards play through the AddMoney coroutine,
 * and the scroll area is re-laid out whenever the ad-removal state can change.
 */
using UnityEngine;
using UnityEngine.UI;
using ElvoZa;
using System.Collections.Generic;
using System.Collections;

public class UIShopManager : MonoBehaviour
{
    public static UIShopManager SharedInstance;

    public UIPopupAnimation PopupAnimation;
    public Button BtnClose;
    public RectTransform RunMoneyEndPos;
    public GameObject ProcessingPanel;
    public RectTransform ScrollRectTransform;

    public List<UIShopItem> shopItems;

    private void Awake()
    {
        SharedInstance = this;
        BtnClose.onClick.AddListener(() =>
        {
            HandleOn_ButtonCloseClick();
        });
        for (int i = 0; i < shopItems.Count; i++)
        {
            // Assignment rather than +=, so each item has exactly this one buy handler.
            shopItems[i].OnBtnBuyClick = HandleOn_ButtonBuyClick;
        }       
    }

    public void Show()
    {
        PopupAnimation.ShowAnimation();
        ShopProductModel[] shopItemsData = GameSettings.SharedInstance.ShopProducts;
        // Items are matched to product data by Id. An item with no match keeps its earlier text,
        // and if several entries share an Id the last one wins.
        for (int i = 0; i < shopItems.Count; i++)
        {
            for (int j = 0; j < shopItemsData.Length; j++)
            {
                if (shopItems[i].Id == shopItemsData[j].Id)
                {
                    shopItems[i].Init(shopItemsData[j].Price, shopItemsData[j].Value);
                }
            }
        }
        // Paired with Pause(false) in the close handler.
        GameManager.SharedInstance.Pause(true);
        ProcessingPanel.SetActive(false);
        SetUpUIWhenRemoveAds();
    }

    private void SetUpUIWhenRemoveAds()
    {
        if (AdManager.SharedInstance.IsAdsRemoved)
        {
            // Layout for the no-ads state; compared with the other branch the height offset is 100
            // larger and the y position 50 lower.
            ScrollRectTransform.anchoredPosition = new Vector2(ScrollRectTransform.anchoredPosition.x, -42.5f);
            ScrollRectTransform.sizeDelta = new Vector2(ScrollRectTransform.sizeDelta.x, -135f);
        }
        else
        {
            ScrollRectTransform.anchoredPosition = new Vector2(ScrollRectTransform.anchoredPosition.x, 7.5f);
            ScrollRectTransform.sizeDelta = new Vector2(ScrollRectTransform.sizeDelta.x, -235f);
        }
    }

    private void HandleOn_ButtonCloseClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        PopupAnimation.HideAnimation(false);
        GameManager.SharedInstance.Pause(false);
    }

    private void HandleOn_ButtonBuyClick(UIShopItem item, string productId)
    {
         SoundManager.SharedInstance.PlaySound("button", false, 1f);
        // Each branch assigns its own completion handler just before starting the ad or purchase,
        // replacing whatever an earlier request left. The result is then handled with this click's
        // item and Id.
        if (productId == "free_gift")
        {
            AdManager.SharedInstance.OnShowRewardVideoFinished = (isSuccess) =>
           {
               if (isSuccess)
               {
                   StartCoroutine(AddMoney(item, productId));
                   AnalyticsManager.SharedInstance.TrackShopAction("FREE_GIFT", "WATCH_VIDEO_SUCCESS", "FREE");
               }
               else
               {
                   AnalyticsManager.SharedInstance.TrackShopAction("FREE_GIFT", "WATCH_VIDEO_FAIL", "FREE");
               }
           };
            AdManager.SharedInstance.ShowRewardVideo();
            AnalyticsManager.SharedInstance.TrackShowAd("REWARD_VIDEO", "SHOP_FREE_GIFT");
            AnalyticsManager.SharedInstance.TrackShopAction("FREE_GIFT", "WATCH_VIDEO", "FREE");
        }
        else if (productId == "remove_ads_by_watch_video")
        {
            AdManager.SharedInstance.OnShowRewardVideoFinished = (isSuccess) =>
            {
                if (isSuccess)
                {
                    // Removes ads for the number of minutes set in GameSettings, then re-lays out
                    // the scroll area for the new state.
                    AdManager.SharedInstance.RemoveAdsShortTime(GameSettings.SharedInstance.WatchVideoToRemoveAdsForMinutes);
                    SetUpUIWhenRemoveAds();
                    AnalyticsManager.SharedInstance.TrackShopAction("REMOVE_AD_BY_VIDEO", "WATCH_VIDEO_SUCCESS", "FREE");
                }
                else
                {
                    AnalyticsManager.SharedInstance.TrackShopAction("REMOVE_AD_BY_VIDEO", "WATCH_VIDEO_FAIL", "FREE");
                }
            };
            AdManager.SharedInstance.ShowRewardVideo();
            AnalyticsManager.SharedInstance.TrackShowAd("REWARD_VIDEO", "SHOP_REMOVE_AD");
            AnalyticsManager.SharedInstance.TrackShopAction("REMOVE_AD_BY_VIDEO", "WATCH_VIDEO", "FREE");
        }
        else
        {
            // Store purchases need the network; without it the player is told and nothing is
            // started.
            if(!HttpRequestManager.SharedInstance.IsNetworkReachability())
            {
                UIPopupManager.SharedInstance.Show("Please check your internet connection and try again", true, null);
                return;
            }
            ProcessingPanel.SetActive(true);
            IAPManager.SharedInstance.OnBuyProductFinish = (product, isSuccess) =>
            {
                ProcessingPanel.SetActive(false);
                if (isSuccess)
                {
                    StartCoroutine(AddMoney(item, productId));
                    // Every successful store purchase here, whatever the product, also removes ads
                    // for good.
                    AdManager.SharedInstance.RemoveAdsForever();
                    SetUpUIWhenRemoveAds();
                    AnalyticsManager.SharedInstance.TrackShopAction(productId, "BUY_SUCCESS", item.TxtPrice.text);
                }
                else
                {
                    UIPopupManager.SharedInstance.Show(LocalizationManager.SharedInstance.GetLanguageWithKey("Purchase failed. Please try again!"), true, null);
                    AnalyticsManager.SharedInstance.TrackShopAction(productId, "BUY_FAIL", item.TxtPrice.text);
                }
            };
            IAPManager.SharedInstance.BuyProductID(productId);
            // Sent right after the request starts, before its result is known.
            AnalyticsManager.SharedInstance.TrackShopAction(productId, "BUY", item.TxtPrice.text);
        }
        
        
    }
    
    /// <summary>
    /// Waits (one second by default), then finds the product by Id and animates its Value from the
    /// item to the money display. The last argument is Value / 15 in integer division, so 300 gives
    /// 20 and any Value under 15 gives 0. Nothing plays if no entry matches.
    /// </summary>
    private IEnumerator AddMoney(UIShopItem item, string productId, float delay = 1f)
    {
        yield return new WaitForSeconds(delay);
        ProcessingPanel.SetActive(false);
        ShopProductModel[] shopItemsData = GameSettings.SharedInstance.ShopProducts;
        for (int i = 0; i < shopItemsData.Length; i++)
        {
            if (shopItemsData[i].Id == productId)
            {
                UIInGameManager.SharedInstance.PlayAddMoneyAnimation(shopItemsData[i].Value, 0.3f, item.RunMoneyStarPos.position, RunMoneyEndPos.position, shopItemsData[i].Value / 15);
                break;
            }
        }
    }
}
