/*
 * Shows a subscription offer that slides up from below, reads and writes the player's premium
 * flag, and runs the purchase and restore flows through IAPManager. Awake wires the buttons and
 * hooks the price refresh to IAP initialisation. Start opens the offer one second in for players
 * who are not premium. Purchase and restore each install their own result handler on
 * IAPManager.OnBuyProductFinish just before starting the request. On success they update
 * IsPremiumUser, remove ads and raise OnSubscriptionFinish(true) so other screens can refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using DG.Tweening;
using ElvoZa;

public class UIPremiumPopup : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds of both the slide-in in Show and the slide-out in Hide.
    /// </summary>
    private const float SHOW_ANIM_TIME = 0.4f;
    public static UIPremiumPopup SharedInstance;

    /// <summary>
    /// Raised only with true, after a successful purchase or restore; UISettingManager listens to
    /// swap its subscribe button for the VIP badge.
    /// </summary>
    public Action<bool> OnSubscriptionFinish;

    public RectTransform Content;
    public Button BtnSubscription;
    public Button BtnRestore;
    public Button BtnPrivacy;
    public Button BtnClose;
    public GameObject ProcessingPanel;
    public Text TxtPriceDetail;
    public Text TxtCoinsFree;

    public RectTransform RunMoneyStarPos;
    public RectTransform RunMoneyEndPos;
    public GameObject UserMoney;
    /// <summary>
    /// Stored in PlayerPrefs as a serialized bool passed through SimplerAES encryption. The getter
    /// reads and decrypts on every access, and a missing or empty entry counts as not premium.
    /// </summary>
    public bool IsPremiumUser
    {
        get
        {
            string data = PlayerPrefs.GetString("GAME_PREMIUM_DATA_KEY");
            if (string.IsNullOrEmpty(data))
                return false;
            data = SimplerAES.SharedInstance.Decrypt(data);
            return CommonUtils.DeserializeObject<bool>(data);
        }
        set
        {
            string data = CommonUtils.SerializeObject(value);
            data = SimplerAES.SharedInstance.Encrypt(data);
            PlayerPrefs.SetString("GAME_PREMIUM_DATA_KEY", data);
        }
    }

    /// <summary>
    /// Source tag given to Show, kept so the later SUCCESS and FAIL analytics events report where
    /// the offer was opened from.
    /// </summary>
    private string showFrom;
    /// <summary>
    /// Last localized price found by SetSubscriptionPrice. It stays 0 until a matching product is
    /// found and keeps its old value if a later lookup throws.
    /// </summary>
    private decimal price;

    private void Awake()
    {
        SharedInstance = this;
        BtnSubscription.onClick.AddListener(() =>
        {
            HandleOn_ButtonSubscriptionClick();
        });
        BtnRestore.onClick.AddListener(() =>
        {
            HandleOn_ButtonRestoreClick();
        });
        BtnPrivacy.onClick.AddListener(() =>
        {
            HandleOn_ButtonPrivacyClick();
        });
        BtnClose.onClick.AddListener(() =>
        {
            HandleOn_ButtonCloseClick();
        });
        // Refreshes the price text once IAP initialisation reports back, in case Show ran before
        // product data was available.
        IAPManager.SharedInstance.OnInitFinish += SetSubscriptionPrice;
        Content.gameObject.SetActive(false);
    }

    private System.Collections.IEnumerator Start ()
    {
        yield return new WaitForSeconds(1);
        if (IsPremiumUser == false)
        {
            Show("AUTO_SHOW");
        }
    }

    public void Show(string showFrom)
    {
        this.showFrom = showFrom;
        BtnClose.gameObject.SetActive(false);
        ProcessingPanel.SetActive(false);
        Content.gameObject.SetActive(true);
        // Places the panel one full height below its resting position so the tween to y = 0 slides
        // it up into view; a 600-unit-high panel starts at -600.
        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, -Content.rect.height);
        Content.DOAnchorPosY(0, SHOW_ANIM_TIME);
        UserMoney.SetActive(false);
        TxtCoinsFree.text = string.Format("{0}\nCOINS FREE ", GameSettings.SharedInstance.DiamondRewardForSubscription);
        SetSubscriptionPrice(true);
        // The close button was hidden above and only comes back half a second after the slide
        // starts.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            BtnClose.gameObject.SetActive(true);
        });
        AnalyticsManager.SharedInstance.TrackSubscripePremium(showFrom, "SHOW", price.ToString(), TxtCoinsFree.text);
    }

    private void SetSubscriptionPrice(bool isSuccess)
    {
        try
        {
            // Any exception here, such as a missing product or a bad format string, is caught and
            // leaves the price text empty. The settings entry whose Id matches the active product
            // supplies a format string whose {0} receives the localized price string, so "{0} per
            // week" with "$4.99" reads "$4.99 per week".
            Product product = IAPManager.SharedInstance.GetProductInfo(GameSettings.SharedInstance.ActiveSubscriptionProduct);
            SubscriptionProductModel[] subscriptionProducts = GameSettings.SharedInstance.Settings.SubscriptionProducts;
            for (int i = 0; i < subscriptionProducts.Length; i++)
            {
                if (subscriptionProducts[i].Id == GameSettings.SharedInstance.ActiveSubscriptionProduct)
                {
                    price = product.metadata.localizedPrice;
                    TxtPriceDetail.text = string.Format(subscriptionProducts[i].Description, product.metadata.localizedPriceString);
                    break;
                }
            }
        }
        catch (Exception)
        {
            TxtPriceDetail.text = string.Empty;
        }
    }

    public void Hide()
    {
        Content.DOAnchorPosY(-Content.rect.height, SHOW_ANIM_TIME).OnComplete(()=>
        {
            Content.gameObject.SetActive(false);
        });
    }

    private void HandleOn_ButtonSubscriptionClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        if (IsPremiumUser == true)
            return;
        if(!HttpRequestManager.SharedInstance.IsNetworkReachability())
        {
            UIPopupManager.SharedInstance.Show("Please check your internet connection and try again", true, null);
            return;
        }

        ProcessingPanel.SetActive(true);
        BtnClose.gameObject.SetActive(false);
        // Assigning replaces any handler set earlier, so only the screen that started the latest
        // purchase or restore receives the result.
        IAPManager.SharedInstance.OnBuyProductFinish = (productId, isSuccess) =>
        {
            ProcessingPanel.SetActive(false);
            // Written on failure too, so a failed purchase stores false.
            IsPremiumUser = isSuccess;
            if (isSuccess)
            {
                AdManager.SharedInstance.RemoveAdsForever();
                UserMoney.SetActive(true);
                // Plays the reward coin animation from the popup toward the money display, then
                // waits one more second before sliding the popup away.
                UIInGameManager.SharedInstance.PlayAddMoneyAnimation(GameSettings.SharedInstance.DiamondRewardForSubscription, 0.2f, RunMoneyStarPos.position, RunMoneyEndPos.position, 15, () =>
                {
                    DOVirtual.DelayedCall(1f, () =>
                    {
                        Hide();
                    });
                });

                if (OnSubscriptionFinish != null)
                    OnSubscriptionFinish(true);
                AnalyticsManager.SharedInstance.TrackSubscripePremium(showFrom, "SUCCESS", price.ToString(), TxtCoinsFree.text);
            }
            else
            {
                // The close button was hidden when the purchase began, so a failure shows it again
                // to let the player leave.
                BtnClose.gameObject.SetActive(true);
                UIPopupManager.SharedInstance.Show(LocalizationManager.SharedInstance.GetLanguageWithKey("Purchase failed. Please try again!"), true, null);
                AnalyticsManager.SharedInstance.TrackSubscripePremium(showFrom, "FAIL", price.ToString(), TxtCoinsFree.text);
            }
        };
        IAPManager.SharedInstance.BuyProductID(GameSettings.SharedInstance.ActiveSubscriptionProduct);          
    }

    /// <summary>
    /// Public so UISettingManager can start a restore from its own button, which gets its click
    /// sound here. Unlike the purchase flow it leaves the close button as it is, and on success it
    /// hides the popup at once and confirms with a message.
    /// </summary>
    public void HandleOn_ButtonRestoreClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        if (!HttpRequestManager.SharedInstance.IsNetworkReachability())
        {
            UIPopupManager.SharedInstance.Show("Please check your internet connection and try again", true, null);
            return;
        }
        ProcessingPanel.SetActive(true);
        IAPManager.SharedInstance.OnBuyProductFinish = (productId, isSuccess) =>
        {
            ProcessingPanel.SetActive(false);
            IsPremiumUser = isSuccess;
            if (isSuccess)
            {
                AdManager.SharedInstance.RemoveAdsForever();
                Hide();
                if (OnSubscriptionFinish != null)
                    OnSubscriptionFinish(true);
                UIPopupManager.SharedInstance.Show("Restore IAP successfully!", true, null);
            }
            else
            {
                UIPopupManager.SharedInstance.Show(LocalizationManager.SharedInstance.GetLanguageWithKey("Restore failed. Please try again!"), true, null);
            }
        };
        IAPManager.SharedInstance.RestorePurchases();
    }

    private void HandleOn_ButtonPrivacyClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Application.OpenURL(GameSettings.PrivacyUrl);
    }

    private void HandleOn_ButtonCloseClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Hide();
    }
}
