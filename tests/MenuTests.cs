/*
 * Checks the menus by scripted clicks and by reading UI state and log lines: start-up loading and
 * registration, the start screen, bottom bar tabs, collection rows and their filter, the unlock
 * popup and the level list. Most tests begin with Open. Open starts the game, optionally writes
 * progress and starts again so that progress is loaded, closes the premium popup and opens a tab.
 * Rows are clicked by their place on screen, so ClickRow turns a collection id into a
 * CollectionItem(Clone)#n index. Started finds the last level that began by reading the warning
 * log.
 */
using System;
using System.IO;
using System.Linq;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Suffix of a screen's moving container; which of these is shown tells which screen is active.
    /// </summary>
    const string M = "/MovingRectTransform";

    static GameDataManager G => GameDataManager.SharedInstance;

    /// <summary>
    /// Cells copies the level list's items in their order, so cell 0 is the collection's first
    /// level.
    /// </summary>
    static UILevelItem[] Cells => UILevelManager.SharedInstance.LevelItems.ToArray();

    // Level 0 of collection 0 with 3 stars, level 1 with these.
    static void Played(int stars, float percent) { Cleared(0, 1); G.ClearLevel(0, 1, stars, percent); }

    // Starts (again on the saved progress if given), closes the premium popup, opens a tab.
    void Open(Action progress = null, string tab = null)
    {
        Start();
        if (progress != null) { progress(); Start(); }
        Run("click UIPremiumPopup/BtnClose", "wait 1");
        if (tab != null) Run("toggle UIBottomBar/" + tab, "wait 1");
    }

    /// <summary>
    /// With rows 0, 1 and 2, id 1 is at index 1 and clicks CollectionItem(Clone)#2. An id not among
    /// the rows gives -1, and the click goes to #0.
    /// </summary>
    void ClickRow(int id) => Run("click CollectionItem(Clone)#" + (Array.FindIndex(Rows(), r => r.CollectionId == id) + 1), "wait 1");

    string[] Lines => Log.ToString().Split('\n');
    bool Logged(string text) => Count(text) > 0;

    static bool[] On(params string[] paths) => paths.Select(Shown).ToArray();

    /// <summary>
    /// Takes the latest line starting with "Warning: COLLECTION::", drops its first nine characters
    /// ("Warning: ") and trims, giving for example COLLECTION::0::LEVEL::3. The result is null when
    /// no level has started.
    /// </summary>
    string Started() => Lines.LastOrDefault(l => l.StartsWith("Warning: COLLECTION::"))?.Substring(9).Trim();

    [Fact] // job 1
    public void StartLoadsDataCachesBundlesAndRegistersOnce()
    {
        // The folder goes to Serve with the country Testland. The game must save that country, and
        // its single registration must land in users.jsonl in the folder.
        var folder = Directory.CreateDirectory(Path.Combine(Data, "server")).FullName;
        File.WriteAllText(Path.Combine(folder, "collections.json"), "[]");
        using (Serve(folder, "Testland"))
        {
            Scene.Load(Data);
            // Reading at 0.9 and again at 1.1 seconds pins the premium popup's appearance between
            // the two.
            EngineHost.Run(0.9f);
            bool early = Shown("UIPremiumPopup/Content");
            EngineHost.Run(0.2f);
            Assert.Equal(new[] { false, true }, new[] { early, Shown("UIPremiumPopup/Content") });
            Assert.Equal(25, GameSettings.SharedInstance.PriceOfHint);
            Sprite avatar = null;
            // avatar is reset after each pass so that a sprite from the previous collection can't
            // satisfy the next check.
            for (int i = 0; i < 3; i++, avatar = null)
            {
                G.GetCollectionAvatar(i, s => avatar = s);
                // Each avatar must come with its bundle cached under BundleCache as
                // collection_i_1.
                Assert.True(avatar != null && File.Exists(Path.Combine(Data, "BundleCache", "collection_" + i + "_1")), "bundle " + i);
            }
            Assert.Equal(new[] { 0, 1, 2 }, Rows().Select(r => r.CollectionId));
            Func<int, bool> background = i => UIBackground.SharedInstance.ImgBG.sprite == UIChangeBackgroundManager.SharedInstance.spritesBG[i];
            Assert.True(background(0));
            Assert.All(new[] { "[Ads] Load REWARD_AD default: ready", "[Store] Initialized", "[Facebook] ActivateApp", "[Notification] Cancel #0" },
                line => Assert.True(Logged(line), line));
            Assert.Equal("REGISTERED", PlayerPrefs.GetString("GAME_NEW_USER_KEY"));
            Assert.Equal("Testland", PlayerPrefs.GetString("GAME_COUNTRY_NAME_KEY"));

            // A restart goes on with the saved progress, background, premium flag and notification id.
            Cleared(0, 2);
            PlayerPrefs.SetInt("GAME_BACKGROUND_INDEX", 2);
            UIPremiumPopup.SharedInstance.IsPremiumUser = true;
            LocalNotificationManager.SharedInstance.ScheduleNotification_Daily();
            Start();
            Assert.Equal(2, G.Stars(0).Count);
            Assert.True(background(2));
            Assert.False(Shown("UIPremiumPopup/Content"));
            // The first start cancels notification #0. The restart must cancel the id saved in
            // DAILY_NOTIFICATION_ID_KEY by the daily schedule.
            Assert.True(Logged("[Notification] Cancel #" + PlayerPrefs.GetInt("DAILY_NOTIFICATION_ID_KEY")));
        }
        // Checked after Serve is disposed: across both starts there must be one registration line
        // and one country lookup.
        Assert.Single(File.ReadAllLines(Path.Combine(folder, "users.jsonl")));
        Assert.Equal(1, Count("GET http://ip-api.com/json"));
    }

    [Fact] // job 2
    public void StartScreenPlaysRecentCollectionAndOnlineIsComingSoon()
    {
        Open(() => { Cleared(1, 2); G.RecentPlayCollectionId = 1; });
        Run("click UIStartGameManager/BtnOnline", "wait 1");
        Assert.Equal("ONLINE mode is coming soon!", TextOf("UIPopupManager/TxtContent"));
        Run("click UIPopupManager/BtnOk", "click UIStartGameManager/BtnPlay", "wait 1");
        // Play must start the recent collection 1 at level 2, its first level not cleared.
        Assert.Equal("COLLECTION::1::LEVEL::2", Started());
        // After OK, the game screen shows, the start screen is hidden and the popup text is gone.
        Assert.Equal(new[] { true, false, false }, On("UIInGameManager" + M, "UIStartGameManager" + M, "UIPopupManager/TxtContent"));
    }

    [Fact] // job 3
    public void BottomBarShowsTabsResyncsSoundAndMovesTheBanner()
    {
        Open(() => Cleared(0, 2), "Collection");
        Assert.Equal(new[] { true, false }, On("UICollectionManager" + M, "UIStartGameManager" + M));
        // Mute is set while the settings tab is closed, and the sound toggle must read off once
        // the tab opens.
        SoundManager.SharedInstance.IsMute = true;
        Run("toggle UIBottomBar/Setting");
        Assert.Equal(new[] { true, false }, On("UISettingManager/Content", "UICollectionManager" + M));
        Assert.False(Find("UISettingManager/TglSound").GetComponent<Toggle>().isOn);
        Run("toggle UIBottomBar/Library");
        Assert.Equal(new[] { true, false }, On("UIStartGameManager" + M, "UISettingManager/Content"));
        Run("click UIStartGameManager/BtnPlay", "wait 0.9");
        // Within 0.9 seconds of Play the bottom bar is hidden and no banner is logged. By 1.1
        // seconds the banner is shown at the top.
        Assert.False(Shown("UIBottomBar") || Logged("Show banner"));
        Run("wait 0.2");
        Assert.True(Logged("[Ads] Show banner at TOP"));
        int hides = Count("[Ads] Hide banner");
        Run("click UIInGameManager/BtnLevels", "wait 1");
        Assert.True(Shown("UIBottomBar"));
        // Leaving the game for the level list must show the bar again and hide the banner exactly
        // once more.
        Assert.Equal(hides + 1, Count("[Ads] Hide banner"));
    }

    [Fact] // job 4
    public void CollectionRowsShowTitleProgressAvatarAndButton()
    {
        Open(() => { Played(2, 96f); LocalizationManager.SharedInstance.SwitchLanguage(LanguageCode.FR); }, "Collection");
        // Level 0 is saved at 3 stars and 100% and level 1 at 2 stars and 96%, across 5 levels of
        // 3 stars. That gives 5/15 stars and (100 + 96) / 5 = 39.2%. Unplayed rows hide the
        // percent, shown here as "-". The language is switched before the restart, so the titles
        // appear in French.
        Assert.Equal(new[] { "Formes de base 5/15 39.2% BtnPlayFree", "Polygones 0/15 - BtnPlayWatchVideo", "Étoiles 0/15 - BtnPlayPremium" },
            Rows().Select(r => r.TxtCollectionTitle.text + " " + r.TxtStars.text + " " + (r.TxtPercent.gameObject.activeInHierarchy ? r.TxtPercent.text : "-")
                + " " + new[] { r.BtnPlayFree, r.BtnPlayWatchVideo, r.BtnPlayPremium }.Single(b => b.activeSelf).name));
        Assert.All(Rows(), r => Assert.NotNull(r.ImgCollection.sprite));
    }

    // Playing: not cleared, with a star; unplayed and cleared ones are left out.
    [Fact] // job 4
    public void PlayingFilterKeepsStartedUnclearedCollections()
    {
        // Collection 0 has stars and is not cleared. Collection 1 is unlocked but unplayed, and
        // collection 2 is played and cleared. Only 0 is left under Playing.
        Open(() => { Cleared(0, 2); G.UnlockCollection(1); Cleared(2, 5); G.ClearCollection(2); }, "Collection");
        Run("toggle TglPlaying");
        Assert.Equal(new[] { 0 }, Rows().Select(r => r.CollectionId));
        Run("toggle TglAll");
        Assert.Equal(new[] { 0, 1, 2 }, Rows().Select(r => r.CollectionId));
    }

    [Theory] // job 5
    [InlineData(0, "COLLECTION::0::LEVEL::0")]
    [InlineData(3, "COLLECTION::0::LEVEL::3")]
    [InlineData(5, null)]
    public void PlayingACollectionStartsItsFirstUnplayedLevel(int played, string level)
    {
        // With 0 or 3 levels cleared, levels 0 and 3 start. With all 5 cleared nothing starts, and
        // the level list shows instead.
        Open(played > 0 ? () => Cleared(0, played) : null, "Collection");
        // A bundle that can't be had leaves the list as it was.
        var bundle = Path.Combine(Data, "BundleCache", "collection_0_1");
        File.Move(bundle, bundle + ".away"); ClickRow(0);
        Assert.True(Shown("UICollectionManager" + M) && Logged("Error: Invalid URI") && !Logged("Exception"));
        File.Move(bundle + ".away", bundle);
        ClickRow(0);
        Assert.True(G.IsUnlockCollection(0));
        // Opening the collection must load its 5 levels.
        Assert.Equal(5, G.CollectionData[0].Levels.Count);
        Assert.Equal(new[] { level != null, level == null }, On("UIInGameManager" + M, "UILevelManager" + M));
        Assert.Equal(level, Started());
    }

    [Fact] // job 6
    public void UnlockPopupShowsCollectionAndOffersPremium()
    {
        Open(null, "Collection");
        // Collection 1 opens the unlock popup, while collection 2 goes straight to the premium
        // popup; neither is unlocked by it.
        ClickRow(1);
        Assert.Equal("Polygons", TextOf("UIUnlockCollectionPopup/TxtCollectionName"));
        Assert.NotNull(Find("UIUnlockCollectionPopup/ImgCollectionImage").GetComponent<Image>().sprite);
        Run("click UIUnlockCollectionPopup/BtnClose", "wait 1");
        Assert.False(Shown("UIUnlockCollectionPopup/Content"));
        ClickRow(1);
        Run("click UIUnlockCollectionPopup/BtnPremium", "wait 1");
        Assert.Equal(new[] { false, true }, On("UIUnlockCollectionPopup/Content", "UIPremiumPopup/Content"));
        Run("click UIPremiumPopup/BtnClose", "wait 1");
        ClickRow(2);
        Assert.Equal(new[] { true, false }, On("UIPremiumPopup/Content", "UIUnlockCollectionPopup/Content"));
        Assert.False(G.IsUnlockCollection(1) || G.IsUnlockCollection(2));
    }

    // No fill: the loading button shows, and a tap on watch after the video lapsed unlocks nothing.
    [Theory] // job 6
    [InlineData(true)]
    [InlineData(false)]
    public void WatchedVideoUnlocksTheCollectionAndRedrawsItsRow(bool fill)
    {
        Open(null, "Collection");
        // With Fill off, this show call leaves no video, so the popup shows the loading button in
        // place of the watch button.
        if (!fill) { Tapdaq.AdManager.Fill = false; AdManager.SharedInstance.ShowRewardVideo(); }
        ClickRow(1);
        Assert.Equal(new[] { fill, !fill }, On("UIUnlockCollectionPopup/BtnWatchVideo", "UIUnlockCollectionPopup/BtnWatchVideoLoading"));
        if (fill) Run("click UIUnlockCollectionPopup/BtnWatchVideo");
        else Find("UIUnlockCollectionPopup/BtnWatchVideo").GetComponent<Button>().onClick.Invoke();
        Run("wait 1");
        // Row 1 must swap its watch-video button for the free one only when the collection was
        // unlocked.
        Assert.Equal(new[] { fill, fill, !fill }, new[] { G.IsUnlockCollection(1), Rows()[1].BtnPlayFree.activeSelf, Rows()[1].BtnPlayWatchVideo.activeSelf });
        Assert.True(Logged(fill ? "ACTION=UNLOCK_SUCCESS_VIDEO" : "ACTION=UNLOCK_FAIL_VIDEO"));
    }

    [Fact] // job 7
    public void LevelListPlaysAnUnlockedCellAndBackUnloadsTheBundle()
    {
        Open(() => Cleared(0, 5), "Collection");
        ClickRow(0);
        // The level objects are kept so that afterwards each must compare equal to null once Back
        // has unloaded them.
        var levels = G.CollectionData[0].Levels.ToList();
        Run("click LevelItems3/BtnLevel", "wait 1");
        Assert.Equal("COLLECTION::0::LEVEL::3", Started());
        Run("click UIInGameManager/BtnLevels", "wait 1", "click UILevelManager/BtnBack", "wait 1");
        Assert.Equal(new[] { true, false, true }, On("UICollectionManager" + M, "UILevelManager" + M, "UIBottomBar"));
        Assert.Empty(G.CollectionData[0].Levels);
        Assert.All(levels, l => Assert.True(l == null));
    }

    // Levels with star entries and the next are unlocked; a missing star takes 0.2 off the fill.
    [Fact] // job 7
    public void LevelCellsShowLockStarsPercentAndIcons()
    {
        Open(() => Played(1, 91f), "Collection");
        ClickRow(0);
        Run("click UIInGameManager/BtnLevels", "wait 1");
        // Levels 0 and 1 have star entries and level 2 is next, so those three are open; levels 3
        // and 4 are locked.
        Assert.Equal(new[] { true, true, true, false, false }, Cells.Select(c => c.PanelUnlocked.activeSelf && c.BtnLevel.interactable && !c.PanelLocking.activeSelf));
        // Fill is 1 less 0.2 per missing star: 3 stars give 1.00 and 1 star gives 0.60. The next,
        // unplayed level keeps full fill, shows no percent and is drawn black.
        Assert.Equal(new[] { "3 1.00 100.0%", "1 0.60 91.0%", "0 1.00 -" }, Cells.Take(3).Select(c => c.Stars.Count(s => s.activeSelf)
            + " " + c.ImgLevel.fillAmount.ToString("F2") + " " + (c.TxtPercent.gameObject.activeSelf ? c.TxtPercent.text : "-")));
        Assert.Equal(new[] { Color.white, Color.white, Color.black }, Cells.Take(3).Select(c => c.ImgLevel.color));
        // Collection 0 marks level 2 with a gift and level 4 with a boss.
        Assert.Equal(new[] { "", "", "gift", "", "boss" }, Cells.Select(c => (c.IconGift.activeSelf ? "gift" : "") + (c.IconBoss.activeSelf ? "boss" : "")));
        // LevelItems3 is locked, so the click starts nothing, and the last start is still level 2
        // from opening the collection.
        Run("click LevelItems3/BtnLevel", "wait 1");
        Assert.Equal("COLLECTION::0::LEVEL::2", Started());
    }
}
