/*
 * Drives the game through scripted clicks and waits, then checks coins, the spin wheel, the shop,
 * premium purchase and ad removal against the screen, the saved PlayerPrefs and the log. Every
 * test calls Start first. InGame and Spin share the path into a level and through one spin. Resume
 * fakes time spent away by rewriting the stored pause time between a pause and an unpause. Removal
 * reads the saved ad removal record, which the ad tests both check and overwrite.
 */
using System;
using System.Linq;
using ElvoZa;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class CoinsTests : GameTest
{
    /// <summary>
    /// The shared message popup's OK button and text, used after each failed purchase or restore.
    /// </summary>
    const string Ok = "UIPopupManager/BtnOk", PopupText = "UIPopupManager/TxtContent";

    // Starts past the tutorial: popup closed, levels 0 and 1 of collection 0 cleared, level 2 in play.
    void InGame()
    {
        Start();
        Run("click UIPremiumPopup/BtnClose", "wait 1");
        Cleared(0, 2);
        Run("click UIStartGameManager/BtnPlay", "wait 1");
    }

    /// <summary>
    /// Spins the wheel and returns the prize. After 2 seconds the wheel must already be past -360
    /// degrees on z. After 5 more the prize is read from the win text and must be one of the
    /// configured SpinWins.
    /// </summary>
    int Spin()
    {
        Run("click UIInGameManager/BtnWheel", "wait 2");
        Assert.True(Find("SpinGame/Wheel").transform.eulerAngles.z < -360f, "the wheel spins whole turns");
        Run("wait 5");
        // Every digit in the text is kept, so "You win 40 coins!" gives 40; a second number
        // anywhere in the text would be joined onto the prize.
        var won = int.Parse(new string(TextOf("SpinGame/TxtWinValue").Where(char.IsDigit).ToArray()));
        Assert.Contains(won, GameSettings.SharedInstance.Settings.SpinWins);
        return won;
    }

    [Fact] // job 15
    public void WheelShowsOnceADayAndGetPaysThePrize()
    {
        InGame();
        Assert.True(Shown("UIInGameManager/BtnWheel"));
        var won = Spin();
        Assert.Equal("You win " + won + " coins!", TextOf("SpinGame/TxtWinValue"));
        Run("click SpinGame/BtnGetReward", "wait 5");
        Assert.Equal(won, Money);
        Assert.False(Shown("SpinGame/Content"));
        // Reopening level 2 from the level list on the same day must leave the wheel hidden.
        Run("click UIInGameManager/BtnLevels", "wait 1", "click UILevelManager/LevelItems2/BtnLevel", "wait 1");
        Assert.False(Shown("UIInGameManager/BtnWheel"));
        // Moving SPIN_DAY_NOW back one day makes the day's spin count as used up yesterday, so the
        // next entry to the level shows the wheel again.
        PlayerPrefs.SetString("SPIN_DAY_NOW", DateTime.Now.AddDays(-1).ToShortDateString());
        Run("click UIInGameManager/BtnLevels", "wait 1", "click UILevelManager/LevelItems2/BtnLevel", "wait 1");
        Assert.True(Shown("UIInGameManager/BtnWheel"));
    }

    // Double pays twice after the rewarded video, once when the video can't be had any more.
    [Theory] // job 15
    [InlineData(true, 2)]
    [InlineData(false, 1)]
    public void WheelDoublePaysTwiceOnlyAfterTheVideo(bool video, int times)
    {
        InGame();
        var won = Spin();
        Assert.True(Shown("SpinGame/BtnDoubleReward"));
        if (!video)
        {
            // With Fill off, this one show call leaves no video behind for the double button,
            // which is the case where times is 1.
            Tapdaq.AdManager.Fill = false;
            Tapdaq.AdManager.ShowRewardVideo("default", null);
        }
        Run("click SpinGame/BtnDoubleReward", "wait 8");
        // The doubled sum must reach both the wallet and the win text, so a prize of 40 with the
        // video gives 80 in each.
        Assert.Equal(won * times, Money);
        Assert.Equal("You win " + won * times + " coins!", TextOf("SpinGame/TxtWinValue"));
        Assert.False(Shown("SpinGame/Content"));
    }

    [Fact] // job 16
    public void ShopOpensForAHintWithTooFewCoins()
    {
        InGame();
        Run("click UIInGameManager/BtnHint", "wait 1");
        Assert.True(Shown("UIShopManager/PopupAnimation"));
        // Every product in ShopProducts must show its Price and, as the gem count, its Value. A
        // product added to the settings therefore needs an item under UIShopManager named by its
        // Id.
        foreach (var product in GameSettings.SharedInstance.ShopProducts)
        {
            Assert.Equal(product.Price, TextOf("UIShopManager/" + product.Id + "/TxtPrice"));
            Assert.Equal(product.Value.ToString(), TextOf("UIShopManager/" + product.Id + "/TxtGem"));
        }
        Run("click UIShopManager/free_gift/BtnBuy", "wait 4");
        // After the free gift the wallet holds 50. The paid coin pack below fails in the unpaid
        // store and leaves that sum unchanged.
        Assert.Equal(50, Money);
        Run("click UIShopManager/remove_ads_by_watch_video/BtnBuy", "wait 1");
        Assert.True(AdManager.SharedInstance.IsAdsRemoved);
        // Removal.To holds the end time as DateTime.ToBinary text. The watch-video removal must
        // end between 29.9 and 30 minutes from now.
        Assert.InRange((DateTime.FromBinary(long.Parse(Removal.To)) - DateTime.Now).TotalMinutes, 29.9, 30);
        Run("click UIShopManager/com.example.drawshape.coins_500/BtnBuy", "wait 1");
        Assert.Equal("Purchase failed. Please try again!", TextOf(PopupText));
        Assert.Equal(50, Money);
        // The drawn shape line is hidden while the shop and its failure popup are up, and comes
        // back once both are closed.
        Assert.False(ShapeLine.active);
        Run("click " + Ok, "click UIShopManager/BtnClose", "wait 1");
        Assert.False(Shown("UIShopManager/PopupAnimation"));
        Assert.True(ShapeLine.active);
    }

    /// <summary>
    /// Deserialises the saved ad removal record; the removal test writes a changed copy back under
    /// the same key.
    /// </summary>
    static AdManager.RemoveAdModel Removal => CommonUtils.DeserializeObject<AdManager.RemoveAdModel>(PlayerPrefs.GetString("ELVOZA_AD_REMOVED_KEY"));

    /// <summary>
    /// Single throws unless exactly one line is named ShapeLine, so every read also checks that
    /// count.
    /// </summary>
    static Vectrosity.VectorLine ShapeLine => Vectrosity.VectorLine.Lines.Single(l => l.name == "ShapeLine");

    [Fact] // job 17
    public void PremiumUnpaidStoreGivesTheFailurePopups()
    {
        Start();
        Assert.True(Shown("UIPremiumPopup/Content"));
        // FakeStore.Paid is not set in this test, so subscription and restore both end in their
        // failure popups and leave premium and ad removal off.
        Run("click UIPremiumPopup/BtnSubscription", "wait 1");
        Assert.Equal("Purchase failed. Please try again!", TextOf(PopupText));
        Run("click " + Ok, "click UIPremiumPopup/BtnRestore", "wait 1");
        Assert.Equal("Restore failed. Please try again!", TextOf(PopupText));
        Assert.False(UIPremiumPopup.SharedInstance.IsPremiumUser);
        Assert.False(AdManager.SharedInstance.IsAdsRemoved);
        Run("click " + Ok, "click UIPremiumPopup/BtnPrivacy", "click UIPremiumPopup/BtnClose", "wait 1");
        // The privacy button is seen only as an OpenURL line in the log carrying
        // GameSettings.PrivacyUrl.
        Assert.Contains("[OpenURL] " + GameSettings.PrivacyUrl, Log.ToString());
        Assert.False(Shown("UIPremiumPopup/Content"));
    }

    // Paid (the test's own store switch): subscribe pays coins, restore doesn't; the flag is kept encrypted.
    [Theory] // job 17
    [InlineData("BtnSubscription", 300)]
    [InlineData("BtnRestore", 0)]
    public void PremiumPaidUnlocksEverything(string button, int coins)
    {
        Start();
        // Set after Start and before the click, so the store treats this subscription or restore
        // as paid.
        FakeStore.Paid = true;
        // The settings tab is opened so that its VIP badge and subscription button can be checked.
        Run("click UIPremiumPopup/" + button, "wait 5", "toggle UIBottomBar/Setting", "wait 1");
        Assert.True(UIPremiumPopup.SharedInstance.IsPremiumUser);
        Assert.True(AdManager.SharedInstance.IsAdsRemoved);
        Assert.Equal(coins, Money);
        Assert.True(Shown("UISettingManager/ImageVIP"));
        Assert.False(Shown("UISettingManager/BtnSubscription"));
        // Premium must unlock every collection in CollectionData, not only the one that led to it.
        Assert.All(GameDataManager.SharedInstance.CollectionData, c => Assert.True(GameDataManager.SharedInstance.IsUnlockCollection(c.Id)));
        Assert.False(Shown("UIPremiumPopup/Content"));
        // The saved premium value must not hold the plain text true. The second Start must still
        // read it back as premium and keep the popup closed.
        Assert.DoesNotContain("true", PlayerPrefs.GetString("GAME_PREMIUM_DATA_KEY"));
        Start();
        Assert.True(UIPremiumPopup.SharedInstance.IsPremiumUser);
        Assert.False(Shown("UIPremiumPopup/Content"));
    }

    // Premium bought from a watch-video collection's unlock popup must still show the VIP badge.
    [Fact] // job 17
    public void PremiumFromTheUnlockPopupShowsTheVipBadge()
    {
        Start();
        FakeStore.Paid = true;
        // Row #2 is collection 1, a watch-video collection. Collection 2 being unlocked afterwards
        // shows that premium unlocked more than the row that was clicked.
        Run("click UIPremiumPopup/BtnClose", "wait 1", "toggle UIBottomBar/Collection", "wait 1",
            "click CollectionItem(Clone)#2", "wait 1", "click UIUnlockCollectionPopup/BtnPremium", "wait 1",
            "click UIPremiumPopup/BtnSubscription", "wait 5", "toggle UIBottomBar/Setting", "wait 1");
        Assert.True(GameDataManager.SharedInstance.IsUnlockCollection(2));
        Assert.True(Shown("UISettingManager/ImageVIP"));
    }

    /// <summary>
    /// Fakes an absence of secondsAway. Between the pause and the unpause, AD_PAUSE_APP_KEY is set
    /// to now minus secondsAway as DateTime.ToBinary text. One frame then runs whatever reacts to
    /// the resume.
    /// </summary>
    void Resume(int secondsAway)
    {
        EngineHost.SendApplicationPause(true);
        PlayerPrefs.SetString("AD_PAUSE_APP_KEY", DateTime.Now.AddSeconds(-secondsAway).ToBinary().ToString());
        EngineHost.SendApplicationPause(false);
        EngineHost.Frame();
    }

    [Fact] // job 18
    public void AdsLoadAndAResumeAfterThirtySecondsShowsThePauseAd()
    {
        Start();
        Run("click UIPremiumPopup/BtnClose", "wait 1");
        foreach (var type in new[] { "BANNER", "INTERSTITIAL", "VIDEO", "REWARD_AD" })
        {
            // Each of the four ad types must log a ready load on the default placement after
            // start.
            Assert.Contains("[Ads] Load " + type + " default: ready", Log.ToString());
        }
        var ad = GameSettings.SharedInstance.PauseGameAdType;
        // Away for 5 seconds shows no pause ad. Away for 31 and then 40 seconds shows one each,
        // which is why the log must read COUNT=2.
        Resume(5);
        Assert.Equal(0, Count("[Ads] Show " + ad));
        Resume(31);
        Resume(40);
        Assert.Equal(2, Count("[Ads] Show " + ad + " default"));
        Assert.Contains("TYPE=" + ad + ", FROM=UNPAUSE, COUNT=2", Log.ToString());
    }

    // Removal: FOREVER ignores its end time, SHORT ends when its minutes are up.
    [Theory] // job 18
    [InlineData(true)]
    [InlineData(false)]
    public void AdsRemovedForeverOrForMinutes(bool forever)
    {
        Start();
        Run("click UIPremiumPopup/BtnClose", "wait 1");
        if (forever) AdManager.SharedInstance.RemoveAdsForever(); else AdManager.SharedInstance.RemoveAdsShortTime(30);
        Assert.True(AdManager.SharedInstance.IsAdsRemoved);
        // Both kinds of removal must hide the banner at once.
        Assert.Contains("[Ads] Hide banner", Log.ToString());
        Resume(31);
        // Even after 31 seconds away and a direct ShowInterstitial call, no interstitial may show
        // while the removal holds.
        AdManager.SharedInstance.ShowInterstitial();
        Assert.Equal(0, Count("[Ads] Show INTERSTITIAL"));
        var model = Removal;
        // Setting To one minute in the past ends a SHORT removal but not a FOREVER one, so only
        // the short case logs one interstitial afterwards.
        model.To = DateTime.Now.AddMinutes(-1).ToBinary().ToString();
        PlayerPrefs.SetString("ELVOZA_AD_REMOVED_KEY", model.SerializeObject());
        Assert.Equal(forever, AdManager.SharedInstance.IsAdsRemoved);
        AdManager.SharedInstance.ShowInterstitial();
        Assert.Equal(forever ? 0 : 1, Count("[Ads] Show INTERSTITIAL"));
    }

    // Gems of moneyPerItem each, the last one the rest; the wallet gets the sum, the callback comes once.
    [Theory] // the coins of jobs 8, 9 and 15 to 17
    [InlineData(25, 10)]
    [InlineData(30, 10)]
    [InlineData(5, 10)]
    public void AddMoneyAnimationPaysTheWholeSumOnce(int money, int perItem)
    {
        Start();
        int calls = 0;
        // The wallet must end at exactly money and the callback must run once within 2 seconds.
        // With money 25 and perItem 10 the gems carry 10, 10 and 5; with 30 they carry 10, 10 and
        // 10; with 5 a single gem carries 5.
        UIInGameManager.SharedInstance.PlayAddMoneyAnimation(money, 0.1f, Vector3.zero, Vector3.one, perItem, () => calls++);
        EngineHost.Run(2f);
        Assert.Equal(money, Money);
        Assert.Equal(1, calls);
    }
}
