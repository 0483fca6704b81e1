/*
 * Drives the running game through the GameTest base to check the settings screen and the services
 * behind it. Run feeds scripted click, toggle, type and wait commands. Each later Start begins a
 * new session, and the tests read back what the earlier one saved. Log gathers output for the
 * assertions to search. Tests that need the backend call Serve, which keeps the host in a field so
 * StopServer can end it partway through a test to provoke failures. Dispose also resets
 * Application.version, which one test changes.
 */
using System;
using System.IO;
using System.Linq;
using ElvoZa;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>
    /// Set and Bg already hold the "click " verb, so appending a button name forms a whole command.
    /// Fb has no verb because it is used with both "click" and "type".
    /// </summary>
    const string Set = "click UISettingManager/", Bg = "click UIChangeBackgroundManager/", Close = "click UIPremiumPopup/BtnClose", Fb = "UIFeedbackManager/";
    /// <summary>
    /// Holds the host returned by Serve, and is null whenever no server runs.
    /// </summary>
    WebApplication server;

    /// <summary>
    /// ServerFile("") gives the root of the copied tree, which is the folder handed to the host.
    /// </summary>
    string ServerFile(string name) => Path.Combine(Data, "server", name);

    // The server stand-in on a free port and a copy of its data, as the game's proxy.
    void Serve()
    {
        // Walks up from the build output until a parent holds stubs/Server/data. If none does,
        // GetDirectoryName eventually returns null and Path.Combine throws.
        var from = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(from, "stubs/Server/data"))) from = Path.GetDirectoryName(from);
        from = Path.Combine(from, "stubs/Server/data");
        // Relative paths rebuild the same tree under Data/server. The directory is created first
        // because File.Copy does not create it, and Copy without overwrite throws on an existing
        // file, so Serve runs at most once per test.
        foreach (var to in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(from, f)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ServerFile(to)));
            File.Copy(Path.Combine(from, to), ServerFile(to));
        }
        // The copy is served rather than the source, so files the server writes, such as
        // feedback.jsonl and users.jsonl, land in this test's Data and can be read back.
        server = Serve(ServerFile(""), "Vietnam");
    }

    /// <summary>
    /// The cast with ?. makes this a no-op when no server runs, so Dispose may call it after a test
    /// already has.
    /// </summary>
    void StopServer() { (server as IDisposable)?.Dispose(); server = null; }

    public override void Dispose() { StopServer(); Application.version = "1.0"; base.Dispose(); }

    static int[] Ids => GameDataManager.SharedInstance.CollectionData.Select(c => c.Id).ToArray();
    static Toggle Tgl(string name) => Find("UISettingManager/" + name).GetComponent<Toggle>();
    static string Popup => TextOf("UIPopupManager/TxtContent");
    static bool Rated => UIRatePopup.SharedInstance.IsRateForThisVersion;
    static float BackgroundWidth => UIBackground.SharedInstance.ImgBG.sprite.rect.width;

    /// <summary>
    /// Single throws unless exactly one row has the id, so this also asserts the row exists once.
    /// </summary>
    static UICollectionItem Row(int id) => Rows().Single(r => r.CollectionId == id);

    /// <summary>
    /// Closes the premium popup shown at launch and waits for it to go before opening settings.
    /// </summary>
    void OpenSettings() { Start(); Run(Close, "wait 1", "toggle UIBottomBar/Setting"); }

    [Fact] // job 19, not premium; Rate is remembered for this version only
    public void SettingsButtonsOpenTheirScreens()
    {
        OpenSettings();
        // Without premium, the background button leads to the premium popup instead of the picker.
        Run(Set + "BtnChangeBG", "wait 1");
        Assert.True(Shown("UIPremiumPopup/Content"));
        Run(Close, "wait 1", Set + "BtnSubscription", "wait 1");
        Assert.Contains("FROM=SETTING_BUTTON_SUBSCRIPTION", Log.ToString());
        Run(Close, "wait 1", Set + "BtnRestore", "wait 1");
        Assert.Equal("Restore failed. Please try again!", Popup);
        // Later closes the rate popup without setting the flag.
        Run("click UIPopupManager/BtnOk", "wait 1", Set + "BtnRateUs", "click UIRatePopup/BtnLater");
        Assert.False(Shown("UIRatePopup/Content") || Rated);
        Run(Set + "BtnRateUs", "click UIRatePopup/BtnRate");
        Assert.Contains("[OpenURL] " + GameSettings.AndroidAppLink, Log.ToString());
        // The flag is tied to the version: after rating it is true, and changing
        // Application.version makes it read false.
        Assert.True(Rated); Application.version = "1.1"; Assert.False(Rated);
    }

    [Fact] // job 19: premium background, mute and language
    public void BackgroundMuteAndLanguageAreKept()
    {
        OpenSettings();
        // Set directly so the background button opens the picker, unlike the first test.
        UIPremiumPopup.SharedInstance.IsPremiumUser = true;
        Run(Set + "BtnChangeBG", "wait 1", Bg + "BtnPrevious");
        // Backgrounds are told apart by sprite width: Previous shows a 1440-wide one, and two Next
        // steps later the 1200-wide one is selected.
        Assert.Equal(1440, Find("UIChangeBackgroundManager/ImgBG").GetComponent<Image>().sprite.rect.width);
        Run(Bg + "BtnNext", Bg + "BtnNext", Bg + "BtnSelectBG", Bg + "BtnClose", "wait 1");
        Assert.Equal(1200, BackgroundWidth);
        var follow = Find("UIBackgroundFollow");
        // Re-enabling the follower makes it pick up the current background sprite, which the next
        // line compares by reference.
        follow.SetActive(false); follow.SetActive(true);
        Assert.Same(UIBackground.SharedInstance.ImgBG.sprite, follow.GetComponent<UIBackgroundFollow>().ImgBG.sprite);
        Tgl("TglSound").isOn = false; Run("toggle UISettingManager/FR");
        // Only log text written after this point is searched, so the Rate click must make no
        // [Sound] entry while sound is off.
        int at = Log.ToString().Length; Run(Set + "BtnRateUs");
        Assert.DoesNotContain("[Sound]", Log.ToString().Substring(at));
        // After a restart, the chosen background, mute state and French language must all be
        // restored.
        Start(); Run("toggle UIBottomBar/Setting");
        Assert.Equal(1200, BackgroundWidth);
        Assert.True(SoundManager.SharedInstance.IsMute && !Tgl("TglSound").isOn && Tgl("FR").isOn);
        Assert.Equal("Formes de base", Row(0).TxtCollectionTitle.text);
    }

    [Fact] // jobs 19 and 21; blank text isn't sent
    public void FeedbackArrivesAtTheServerAndFailsWithoutIt()
    {
        Serve(); OpenSettings();
        // Sending with empty content must write nothing to the server.
        Run(Set + "BtnFeedback", "click " + Fb + "BtnSend", "wait 1");
        Assert.False(File.Exists(ServerFile("feedback.jsonl")));
        Run("type " + Fb + "InputContent More stars please", "click " + Fb + "BtnSend", "wait 1");
        // Exactly one line must have been written, and it must hold the typed text.
        Assert.Contains("\"Content\":\"More stars please\"", Assert.Single(File.ReadAllLines(ServerFile("feedback.jsonl"))));
        Assert.Equal("Thank you for your feedback!", Popup);
        // With the server gone, the next send must show the failure popup.
        StopServer();
        Run("click UIPopupManager/BtnOk", Set + "BtnFeedback", "type " + Fb + "InputContent Again", "click " + Fb + "BtnSend", "wait 1");
        Assert.StartsWith("Sending feedback failed: ", Popup);
    }

    [Fact] // job 20
    public void DailyNotificationIsScheduledOnPauseAndCancelledOnResume()
    {
        // Pausing schedules exactly one notification, at 20:00 tomorrow, and resuming clears every
        // scheduled one.
        Start(); EngineHost.SendApplicationPause(true);
        var daily = Assert.Single(LocalNotificationBridge.Scheduled.Values);
        Assert.Equal((DateTime.Today.AddDays(1).AddHours(20), "Come back and draw today's shapes!"), (daily.Date, daily.Message));
        EngineHost.SendApplicationPause(false); Assert.Empty(LocalNotificationBridge.Scheduled);
        var manager = LocalNotificationManager.SharedInstance;
        manager.ScheduleNotification_FreeGift(); manager.ScheduleNotification_DailyGift();
        // Of the two notifications, the one with the larger Id must fall at 09:00 tomorrow.
        var gift = LocalNotificationBridge.Scheduled.Values.OrderBy(n => n.Id).Last();
        Assert.Equal((2, DateTime.Today.AddDays(1).AddHours(9)), (LocalNotificationBridge.Scheduled.Count, gift.Date));
    }

    [Fact] // job 21: registered at the first start the server answers, then never again
    public void NewServerCollectionIsDownloadedListedCachedAndPlayable()
    {
        // The first Start has no server. The second registers the user and downloads collection 3.
        // The third must not register again, so users.jsonl keeps a single line.
        Start(); Serve(); Start(); Start();
        Assert.Equal(new[] { 0, 1, 2, 3 }, Ids);
        Assert.True(File.Exists(Path.Combine(Data, "BundleCache", "collection_3_1")));
        Assert.Contains("\"Game\":\"Draw Shape\"", Assert.Single(File.ReadAllLines(ServerFile("users.jsonl"))));
        Assert.Contains("[Server] POST https://api.elvoza.example/user -> 200", Log.ToString());
        // With the server stopped, collection 3 must still come from the cache, be listed with its
        // title and image, and open into play.
        StopServer(); Start();
        Run(Close, "wait 1", "toggle UIBottomBar/Collection");
        Assert.Equal("Arrows", Row(3).TxtCollectionTitle.text);
        Assert.NotNull(Row(3).ImgCollection.sprite);
        Row(3).GetComponent<Button>().onClick.Invoke(); Run("wait 1");
        Assert.True(Shown("UIInGameManager/MovingRectTransform"));
        Assert.Equal(5, GameDataManager.SharedInstance.CollectionData[3].Levels.Count);
    }

    [Fact] // job 21: a short pause doesn't ask
    public void ResumeAfterOver300SecondsAsksForNewCollections()
    {
        Start(); Serve(); Run("pause 0");
        Assert.Equal(new[] { 0, 1, 2 }, Ids);
        EngineHost.SendApplicationPause(true);
        // Set between pause and resume, so resume sees a pause 301 seconds old, just over the
        // 300-second limit.
        PlayerPrefs.SetString("CHECK_DATA_PAUSE_APP_KEY", DateTime.Now.AddSeconds(-301).ToBinary().ToString());
        EngineHost.SendApplicationPause(false); EngineHost.Run(1f);
        Assert.Equal("Arrows", Row(3).TxtCollectionTitle.text);
    }

    [Fact] // job 22
    public void AdShowCountsByTypeAreKeptAcrossCalls()
    {
        Action<string, string> track = (type, from) => AnalyticsManager.SharedInstance.TrackShowAd(type, from);
        // Counts are per type and survive a restart: the second BANNER after the restart logs
        // COUNT=2, while INTERSTITIAL stays at 1.
        Start(); track("BANNER", "A"); track("INTERSTITIAL", "B");
        Start(); track("BANNER", "C");
        Assert.Contains("TYPE=INTERSTITIAL, FROM=B, COUNT=1", Log.ToString());
        Assert.Contains("TYPE=BANNER, FROM=C, COUNT=2", Log.ToString());
    }

    [Fact] // job 23: keys left out keep the defaults, and so does an update without the file
    public void RemoteSettingsOverrideTheDefaults()
    {
        Start(); var path = Path.Combine(Data, "RemoteSettings.json");
        // ShopProducts is a JSON string nested in the JSON. FreeGiftValue feeds FreeGiftMaxValue,
        // and the absent MoneyWhenClearCollection keeps its default of 100.
        File.WriteAllText(path, @"{""PriceOfHint"":40,""FreeGiftValue"":80,""ShopProducts"":""[{\""Id\"":\""free_gift\"",\""Value\"":70}]""}");
        RemoteSettings.ForceUpdate();
        var s = GameSettings.SharedInstance;
        Assert.Equal((40, 80, 100, 70), (s.PriceOfHint, s.FreeGiftMaxValue, s.MoneyWhenClearCollection, Assert.Single(s.ShopProducts).Value));
        // Updating with no file restores every default: hint price 25, free gift 50 and the four
        // shop products.
        File.Delete(path); RemoteSettings.ForceUpdate();
        Assert.Equal((25, 50, 4), (s.PriceOfHint, s.FreeGiftMaxValue, s.ShopProducts.Length));
    }

    [Fact] // job 24: a file:// PNG as the download, then the saved file
    public void TextureManagerDownloadsCachesAndLoadsFromFile()
    {
        Start();
        var png = Path.Combine(Data, "shape.png");
        // A 3x5 PNG on disk, fetched through its file URI as if it were a download.
        File.WriteAllBytes(png, new Texture2D(3, 5).EncodeToPNG());
        var url = new Uri(png).AbsoluteUri;
        Texture2D got = null; var tm = TextureManager.SharedInstance;
        tm.GetTexture(url, t => got = t); EngineHost.Run(0.1f);
        Assert.Equal((3, 5), (got.width, got.height));
        // With the source deleted, the second request is answered from the cache, with no frames
        // run in between.
        File.Delete(png); tm.GetTexture(url, t => got = t);
        Assert.Equal(5, got.height);
        // A texture cached by hand must still be found after a restart.
        tm.CacheTexture("http://cdn.example/a.png", new Texture2D(7, 2));
        Start(); tm = TextureManager.SharedInstance;
        tm.GetTexture("http://cdn.example/a.png", t => got = t);
        Assert.Equal(7, got.width);
        // A URL that neither exists nor is cached must give the callback null.
        tm.GetTexture(url + "x", t => got = t); EngineHost.Run(0.1f);
        Assert.Null(got);
    }

    [Fact] // job 24; StoreageUtils encrypts as IsPremiumUser does
    public void StoredValuesFlagsAndImagesAreKept()
    {
        Start();
        StoreageUtils.SetValue(new UserCollectionData { Id = 4, Stars = { 3, 1 } }, "plain");
        StoreageUtils.SetValueWithEncryption(new UserCollectionData { Id = 5 }, "secret");
        // The encrypted form must not contain the plain JSON key.
        Assert.DoesNotContain("\"id\"", PlayerPrefs.GetString("secret"));
        UIPremiumPopup.SharedInstance.IsPremiumUser = true;
        var data = GameDataManager.SharedInstance;
        // Collection 2 is cleared without being unlocked, and after the restart it must read as
        // not cleared.
        data.UnlockCollection(1); data.ClearCollection(1); data.ReceiveCollectionGift(1); data.ClearCollection(2);
        data.SaveLevelImage(1, 0, Scene.NewSprite(32, 16));
        Start();
        Assert.Equal(new[] { 3, 1 }, StoreageUtils.GetValue<UserCollectionData>("plain").Stars);
        Assert.Equal(5, StoreageUtils.GetValueWithEncryption<UserCollectionData>("secret").Id);
        // The premium flag is stored encrypted under this key.
        Assert.True(StoreageUtils.GetValueWithEncryption<bool>("GAME_PREMIUM_DATA_KEY"));
        data = GameDataManager.SharedInstance;
        Assert.True(data.IsClearCollection(1) && data.IsReceiveCollectionGift(1));
        Assert.False(data.IsClearCollection(2) || data.IsReceiveCollectionGift(0));
        Sprite image = null; data.GetLevelImage(1, 0, s => image = s);
        Assert.Equal((32f, 16f), (image.rect.width, image.rect.height));
        // A level with no saved image must give the callback null.
        data.GetLevelImage(1, 1, s => image = s);
        Assert.Null(image);
    }

    [Fact] // job 24: the answer comes once the popup has closed
    public void PopupShowsTheChosenButtonsAndCallsBack()
    {
        Start();
        bool? answer = null;
        ElvoZa.Popup.SharedInstance.Show("Title", "Sure?", true, true, callback: b => answer = b);
        Assert.Equal("Sure?", TextOf("Popup/txtContent"));
        Assert.True(Shown("Popup/btnYes") && Shown("Popup/btnNo") && !Shown("Popup/btnClose"));
        // The answer is held back until the close animation has run for half a second.
        Run("click Popup/btnYes"); Assert.Null(answer);
        Run("wait 0.5"); Assert.True(answer == true && !Shown("Popup/_popupAnim"));
        // With the default buttons only Close shows, and closing answers false.
        ElvoZa.Popup.SharedInstance.Show("Info", "Done", callback: b => answer = b);
        Assert.True(Shown("Popup/btnClose") && !Shown("Popup/btnYes"));
        Run("click Popup/btnClose", "wait 0.5");
        Assert.False(answer);
    }

    [Fact] // job 24; the frame animation pauses while hidden
    public void WidgetsDoTheirPart()
    {
        Start();
        var prefab = new GameObject("Dot");
        // The pool hands back an instance only once it is inactive, so the first call's object
        // returns after SetActive(false).
        var first = PoolManager.SharedInstance.Spawn("Dot", prefab);
        Assert.NotSame(first, PoolManager.SharedInstance.Spawn("Dot", prefab));
        first.SetActive(false); Assert.Same(first, PoolManager.SharedInstance.Spawn("Dot", prefab));
        var camera = Find("Camera").GetComponent<Camera>();
        // Each aspect ratio maps to one device type, and the narrowest, 0.4, matches none and
        // gives "Unknow" as spelled.
        Assert.Equal("Portrait3x4 Portrait2x3 Portrait9x16 Portrait9x195 Unknow", string.Join(" ", new[] { 0.75f, 0.7f, 0.5625f, 0.47f, 0.4f }
            .Select(aspect => { camera.aspect = aspect; return UIDeviceType.GetType(camera); })));
        Assert.Equal("Polygons", UICollectionManager.SharedInstance.GetTitle(1));
        Find("UICollectionManager/TglPlaying").GetComponent<Toggle>().isOn = true; Assert.Equal("Stars", UICollectionManager.SharedInstance.GetTitle(2));
        var zoom = CameraZoomController.SharedInstance;
        // Zoom 2 doubles the orthographic size from 5 to 10 and lifts the camera by 3.5. Zoom 1
        // restores both.
        zoom.SetZoom(2f); Assert.Equal((10f, 3.5f), (camera.orthographicSize, (float)Math.Round(zoom.transform.position.y, 3)));
        zoom.SetZoom(1f); Assert.Equal((5f, 0f), (camera.orthographicSize, zoom.transform.position.y));
        // A camera that starts higher zooms from its own height.
        var raised = new GameObject("Raised").AddComponent<Camera>();
        raised.transform.position = new Vector3(0f, 1f, -10f);
        // The wait lets the new component run its startup and record the camera's height of 1, so
        // zoom 2 lands at 1 + 3.5 = 4.5.
        zoom = raised.gameObject.AddComponent<CameraZoomController>(); Run("wait 0.1");
        zoom.SetZoom(2f); Assert.Equal(4.5f, (float)Math.Round(raised.transform.position.y, 3));
        var slide = Find("UISubscriptionFeatureSlide").GetComponent<UISubscriptionFeatureSlide>().SnapScrollRect.content;
        // After 1.6 seconds the feature slide must have moved its content to -900.
        Run("wait 1.6"); Assert.Equal(-900f, slide.anchoredPosition.x, 1);
        var sprites = Enumerable.Range(1, 4).Select(i => Scene.NewSprite(i, i)).ToArray();
        var anim = new GameObject("Anim").AddComponent<UIFrameByFrameAnim>();
        (anim.ImgAnim, anim.SpritesAnim, anim.AnimTime) = (anim.gameObject.AddComponent<Image>(), sprites, 1f);
        Run("wait 0.4"); Assert.Same(sprites[0], anim.ImgAnim.sprite);
        // The half second while hidden must not advance the animation: after 0.6 seconds of
        // visible time it shows only the second sprite.
        anim.gameObject.SetActive(false); Run("wait 0.5");
        anim.gameObject.SetActive(true); Run("wait 0.2");
        Assert.Same(sprites[1], anim.ImgAnim.sprite);
    }
}
