/*
 * Holds game tuning values. Start deserializes the default settings text into a model, then copies
 * each value, preferring a remote setting with the matching key when one exists. The Updated event
 * reruns the copy whenever remote settings change, and OnDestroy unsubscribes. SharedInstance is
 * set in Awake, but Settings stays null until Start runs.
 */
using UnityEngine;
using ElvoZa;

public class GameSettings : MonoBehaviour
{
    public static string PrivacyUrl = "http://www.studio.example/privacy_policy.html";
    public static string iOSAppId = "YOUR_IOS_APP_ID";
    public static string AndroidAppLink = "market://details?id=com.example.drawshape";

    public static GameSettings SharedInstance;

    public TextAsset DefaultSettings;

    public int MoneyWhenClearCollection;
    public int PriceOfHint;

    public string ActiveSubscriptionProduct;
    public int DiamondRewardForSubscription;

    /// <summary>
    /// Multiplies first-clear money for premium users.
    /// </summary>
    public int MultiplyFactorForPremium;

    public ShopProductModel[] ShopProducts;

    public int ShowInterstitialAfterClearXLevels;
    public int ShowInterstitialAfterFailXTimes;

    public int WatchVideoToRemoveAdsForMinutes;

    public string PauseGameAdType;
    
    public int FreeGiftMaxValue;
    public int FreeGiftPercent;

    SettingsModel settings;
    public SettingsModel Settings { get { return this.settings; } }

    void Awake()
    {
        SharedInstance = this;
    }

    void Start()
    {
        // Subscribing here means every later remote update reapplies the values.
        RemoteSettings.Updated += SetupParameters;

        // Must be assigned before SetupParameters, which reads every fallback from it.
        settings = CommonUtils.DeserializeObject<SettingsModel>(this.DefaultSettings.text);
        SetupParameters();
    }

    void OnDestroy()
    {
        RemoteSettings.Updated -= SetupParameters;
    }
    
    void SetupParameters()
    {
        this.PriceOfHint = RemoteSettings.GetInt("PriceOfHint", Settings.PriceOfHint);
        this.MoneyWhenClearCollection = RemoteSettings.GetInt("MoneyWhenClearCollection", Settings.MoneyWhenClearCollection);

        this.DiamondRewardForSubscription = RemoteSettings.GetInt("DiamondRewardForSubscription", Settings.DiamondRewardForSubscription);

        this.MultiplyFactorForPremium = RemoteSettings.GetInt("MultiplyFactorForPremium", Settings.MultiplyFactorForPremium);

        this.ShowInterstitialAfterClearXLevels = RemoteSettings.GetInt("ShowInterstitialAfterClearXLevels", Settings.ShowInterstitialAfterClearXLevels);
        this.ShowInterstitialAfterFailXTimes = RemoteSettings.GetInt("ShowInterstitialAfterFailXTimes", Settings.ShowInterstitialAfterFailXTimes);

        this.PauseGameAdType = RemoteSettings.GetString("PauseGameAdType", Settings.PauseGameAdType);

        this.WatchVideoToRemoveAdsForMinutes = RemoteSettings.GetInt("WatchVideoToRemoveAdsForMinutes", Settings.WatchVideoToRemoveAdsForMinutes);

        // The two free-gift fields read keys named FreeGiftValue and FreeGiftRate.
        this.FreeGiftMaxValue = RemoteSettings.GetInt("FreeGiftValue", Settings.FreeGiftValue);
        this.FreeGiftPercent = RemoteSettings.GetInt("FreeGiftRate", Settings.FreeGiftRate);

        // Falls back to the first default subscription, so that list needs at least one entry.
        this.ActiveSubscriptionProduct = RemoteSettings.GetString("ActiveSubscriptionProduct", Settings.SubscriptionProducts[0].Id);

        var shopProducts = RemoteSettings.GetString("ShopProducts", string.Empty);
        // An empty or missing remote value keeps the default shop list; anything else is parsed as
        // a product array.
        if (string.IsNullOrEmpty(shopProducts))
        {
            this.ShopProducts = Settings.ShopProducts;
        }
        else
        {
            this.ShopProducts = CommonUtils.DeserializeObject<ShopProductModel[]>(shopProducts);
        }
    }
}
