/// <summary>
/// Default settings deserialized from text; GameSettings copies most fields, and GameManager
/// indexes MoneyByStar by star count, so it needs entries for indices 0 through 3.
/// </summary>
public class SettingsModel
{
    public int PriceOfHint;
    public int MoneyWhenClearCollection;
    
    public int DiamondRewardForSubscription;
    
    public int MultiplyFactorForPremium;
    
    public int ShowInterstitialAfterClearXLevels;
    public int ShowInterstitialAfterFailXTimes;

    public int WatchVideoToRemoveAdsForMinutes;
    
    public int FreeGiftValue;
    public int FreeGiftRate;

    public string PauseGameAdType;

    public int[] MoneyByStar;
    public int[] SpinWins;
    
    public SubscriptionProductModel[] SubscriptionProducts;
    public ShopProductModel[] ShopProducts;
}
