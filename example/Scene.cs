// The host's part of a scene load: builds the objects the game's scene would hold, fills their
// object fields with placeholder children as the scene would, then wakes them as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every root inactive, fills its components' fields with children, then activates all roots
/// in the order added and runs one frame, so waking components find their fields filled.
/// </summary>
public static class Scene
{
    static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
    /// <summary>
    /// The one scene camera; Make returns it for every Camera field instead of building another.
    /// </summary>
    static Camera sceneCamera;

    // Fields that hold the part of a screen that is shown and hidden: the other fields go under it.
    static readonly string[] ContainerFields = { "Transitioner", "PopupAnimation", "_popupAnim", "Content" };

    /// <summary>
    /// Item counts for list or array fields of Unity objects, by field name; such fields not listed
    /// stay empty. Stars, for example, becomes Stars0 to Stars2.
    /// </summary>
    static readonly Dictionary<string, int> ListCounts = new Dictionary<string, int>
    {
        { "LevelItems", 5 }, { "WinItems", 6 }, { "Stars", 3 },
    };

    // Objects that the scene keeps hidden until the game shows them.
    static readonly string[] HiddenAtStart = { "PopupAnimation", "_popupAnim", "Board", "Step1Hold", "Step1Release", "Step2", "ProcessingPanel" };

    public static void Load(string persistentDataPath)
    {
        // Host and static events are cleared first, so a second load in the same process starts
        // from nothing.
        EngineHost.Reset();
        ClearStaticEvents();
        Directory.CreateDirectory(persistentDataPath);
        Application.persistentDataPath = persistentDataPath;
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.targetFrameRate = 60;

        var objects = new List<GameObject>();
        // Objects start inactive so no component wakes while its fields are still being filled;
        // Load activates them all at its end.
        GameObject Add(string name, params Type[] types)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var type in types)
            {
                Fill(go.AddComponent(type));
            }
            objects.Add(go);
            return go;
        }

        // Roots wake in the order added, so these managers wake before the screens below.
        Add("GameSettings", typeof(GameSettings));
        Add("GameDataManager", typeof(GameDataManager));
        Add("HttpRequestManager", typeof(HttpRequestManager));
        sceneCamera = Add("Camera", typeof(Camera), typeof(CameraZoomController)).GetComponent<Camera>();
        Add("GameManager", typeof(GameManager));
        foreach (var type in new[] { typeof(AnalyticsManager), typeof(FBManager), typeof(PoolManager), typeof(AdManager), typeof(TextureManager),
            typeof(LocalNotificationManager), typeof(SoundManager), typeof(LocalizationManager), typeof(IAPManager), typeof(ElvoZaTouch) })
        {
            Add(type.Name, type);
        }
        // Fill leaves strings and numbers at their defaults, so the notification texts and times
        // are set by hand.
        var notifications = objects.Single(o => o.name == "LocalNotificationManager").GetComponent<LocalNotificationManager>();
        notifications.DAILY_NOTIFICATION_MESSAGE = "Come back and draw today's shapes!";
        notifications.DAILY_NOTIFICATION_FIRE_AT_DAYS = 1;
        notifications.DAILY_NOTIFICATION_FIRE_AT_HOURS = 20;
        notifications.DAILY_GIFT_NOTIFICATION_MESSAGE = "Your daily gift is waiting!";
        notifications.DAILY_GIFT_NOTIFICATION_FIRE_AT_HOURS = 9;

        var background = Add("UIBackground", typeof(UIBackground));
        // Placeholder rect sizes; the background image is set wider than the screen.
        Size(background, 1080, 1920);
        Size(background.GetComponent<UIBackground>().ImgRectTransform.gameObject, 2000, 1920);
        background.GetComponent<UIBackground>().MoveSpeed = 20f;

        var start = Add("UIStartGameManager", typeof(UIStartGameManager));
        var collections = Add("UICollectionManager", typeof(UICollectionManager));
        Size(collections.GetComponent<UICollectionManager>().RecycleScrollRect.gameObject, 1080, 1500);
        // Make skips fields whose names end in Prefab, so prefabs are built here, under the asset
        // root.
        collections.GetComponent<UICollectionManager>().CollectionItemPrefab = Prefab("CollectionItem", typeof(Button), typeof(UICollectionItem));
        // The two toggles share a group on TglAll's parent, with TglAll on.
        Group(collections.GetComponent<UICollectionManager>().TglAll, collections.GetComponent<UICollectionManager>().TglPlaying);
        foreach (var item in Add("UILevelManager", typeof(UILevelManager)).GetComponent<UILevelManager>().LevelItems)
        {
            // Stars, level image and percent text go under PanelUnlocked, so they show and hide
            // with it.
            foreach (var part in item.Stars.Append(item.ImgLevel.gameObject).Append(item.TxtPercent.gameObject))
            {
                part.transform.SetParent(item.PanelUnlocked.transform, false);
            }
        }
        var inGame = Add("UIInGameManager", typeof(UIInGameManager));
        var gem = Prefab("Gem", typeof(Image), typeof(UIGemAnim));
        inGame.GetComponent<UIInGameManager>().GemPrefab = gem;
        Add("UILevelCompleteManager", typeof(UILevelCompleteManager));
        // The board is moved inside the in-game screen's moving part; being in the added list, it
        // is still activated with the others at the end.
        Add("UIBossLevelBoard", typeof(UIBossLevelBoard)).transform.SetParent(inGame.GetComponent<UIInGameManager>().Transitioner.MovingRectTransform, false);
        Add("UITutorialManager", typeof(UITutorialManager));
        Add("SpinGame", typeof(SpinGame));

        var shop = Add("UIShopManager", typeof(UIShopManager)).GetComponent<UIShopManager>();
        // Shop items come from DefaultSettings.json, one per product, placed under the shop's
        // PopupAnimation, which Fill has already made and hidden.
        var settings = CommonUtils.DeserializeObject<SettingsModel>(File.ReadAllText(Path.Combine(DataFolder, "DefaultSettings.json")));
        shop.shopItems = settings.ShopProducts.Select(product =>
        {
            var item = Child(shop.PopupAnimation.gameObject, product.Id, typeof(LayoutElement), typeof(UIShopItem)).GetComponent<UIShopItem>();
            item.Id = product.Id;
            // These two ids are the ones IAPManager leaves out of the store, so they are marked
            // Free.
            item.Type = product.Id == "free_gift" || product.Id == "remove_ads_by_watch_video" ? UIShopItem.ItemType.Free : UIShopItem.ItemType.Buy;
            return item;
        }).ToList();

        var premium = Add("UIPremiumPopup", typeof(UIPremiumPopup)).GetComponent<UIPremiumPopup>();
        Size(premium.Content.gameObject, 1080, 1600);
        var slide = Child(premium.Content.gameObject, "UISubscriptionFeatureSlide", typeof(UISubscriptionFeatureSlide)).GetComponent<UISubscriptionFeatureSlide>();
        // Scroll view, reference and grid cell all get the same 900 by 400 size.
        slide.Pages = 3;
        Size(slide.SnapScrollRect.gameObject, 900, 400);
        Size(slide.ReferenceRTransform.gameObject, 900, 400);
        slide.GridGroup.cellSize = new Vector2(900, 400);

        Add("UIUnlockCollectionPopup", typeof(UIUnlockCollectionPopup));
        var setting = Add("UISettingManager", typeof(UISettingManager)).GetComponent<UISettingManager>();
        var languages = Child(setting.Content, "Languages", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        setting.TglLanguages = Enum.GetValues(typeof(LanguageCode)).Cast<LanguageCode>().Select(code =>
        {
            var toggle = Child(languages.gameObject, code.ToString(), typeof(Toggle), typeof(LocalizationToggle));
            toggle.GetComponent<Toggle>().group = languages;
            toggle.GetComponent<LocalizationToggle>().Code = code;
            return toggle.GetComponent<LocalizationToggle>();
        }).ToList();
        setting.TglSound.isOn = true;

        var changeBackground = Add("UIChangeBackgroundManager", typeof(UIChangeBackgroundManager)).GetComponent<UIChangeBackgroundManager>();
        changeBackground.ImgBG.gameObject.AddComponent<AspectRatioFitter>();
        changeBackground.spritesBG = new[] { NewSprite(1080, 1920), NewSprite(1200, 1920), NewSprite(1440, 1920) };
        Add("UIBackgroundFollow", typeof(UIBackgroundFollow));
        Add("UIPopupManager", typeof(UIPopupManager));
        Add("UIRatePopup", typeof(UIRatePopup));
        Add("UIFeedbackManager", typeof(UIFeedbackManager));

        var bar = Add("UIBottomBar", typeof(UIBottomBar)).GetComponent<UIBottomBar>();
        var tabContents = new[] { start.GetComponent<UIStartGameManager>().Transitioner.MovingRectTransform.gameObject,
            collections.GetComponent<UICollectionManager>().Transitioner.MovingRectTransform.gameObject, setting.Content };
        // Content is picked by (int)tab, so TabType values must run 0, 1, 2 for start, collections
        // and settings.
        bar.Tabs = Enum.GetValues(typeof(UIBottomBar.TabType)).Cast<UIBottomBar.TabType>().Select(tab => new UIBottomBar.TabPair
        {
            TabType = tab,
            TabContent = new List<GameObject> { tabContents[(int)tab] },
            TabToggle = Child(bar.gameObject, tab.ToString(), typeof(Toggle)).GetComponent<Toggle>(),
        }).ToList();
        foreach (var tab in bar.Tabs)
        {
            tab.TabToggle.group = bar.TglGroup;
        }
        bar.Tabs[0].TabToggle.isOn = true;
        setting.Content.SetActive(false);

        var popup = Add("Popup", typeof(Popup)).GetComponent<Popup>();
        // Fill made these three as plain objects; Wire adds a Button to each and binds the popup's
        // handler.
        Wire(popup.btnYes, popup.HandleOnButton_YesClicked);
        Wire(popup.btnNo, popup.HandleOnButton_NoClicked);
        Wire(popup.btnClose, popup.HandleOnButton_CloseClicked);

        // All roots are activated before one frame runs, then remote settings are refreshed.
        foreach (var go in objects)
        {
            go.SetActive(true);
        }
        EngineHost.Frame();
        RemoteSettings.ForceUpdate();
    }

    /// <summary>
    /// Fills every object field of a game component, as the scene would: a child named after the
    /// field, itself filled; placeholder art and the game's data files.
    /// </summary>
    static void Fill(Component component)
    {
        // Runs for every component, Unity's included: a ScrollRect without content gets a Content
        // child.
        if (component is ScrollRect scroll && scroll.content == null)
        {
            scroll.content = Child(component.gameObject, "Content").GetComponent<RectTransform>();
        }
        // Only components from the game's own assembly have their fields filled.
        if (component.GetType().Assembly != typeof(GameManager).Assembly)
        {
            return;
        }
        var parent = component.gameObject;
        var fields = new List<FieldInfo>();
        // Walks from the concrete type up to MonoBehaviour, taking each level's public and
        // [SerializeField] fields.
        for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
        }
        // Container fields sort first, in ContainerFields order, so parent switches before other
        // fields are made: with fields BtnPlay and Transitioner, Transitioner is made first and
        // BtnPlay goes under its moving part. Other fields keep their order.
        fields = fields.OrderBy(f => Array.IndexOf(ContainerFields, f.Name) is var i && i >= 0 ? i : ContainerFields.Length).ToList();
        foreach (var field in fields)
        {
            // A field already holding a value is kept, unless it is an empty list, which is
            // refilled.
            if (field.GetValue(component) is object value && !(value is IList list && list.Count == 0))
            {
                continue;
            }
            var made = Make(field.FieldType, field.Name, parent);
            // Null means the type is not built here, so the field stays as it was.
            if (made == null)
            {
                continue;
            }
            field.SetValue(component, made);
            if (Array.IndexOf(ContainerFields, field.Name) >= 0)
            {
                // Later fields go under this container; with several containers the last one made
                // wins.
                parent = field.Name == "Transitioner" ? ((UIScreenTransitioning)made).MovingRectTransform.gameObject : ObjectOf(made);
            }
            if (Array.IndexOf(HiddenAtStart, field.Name) >= 0)
            {
                // Hidden right after it is made, so it stays hidden when its root is activated.
                ObjectOf(made).SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds a value for one field by its type; the check order matters, as Camera is itself a
    /// Component and the Prefab name test must run before the type tests.
    /// </summary>
    static object Make(Type type, string name, GameObject parent)
    {
        if (type == typeof(Camera))
        {
            return sceneCamera;
        }
        if (name.EndsWith("Prefab"))
        {
            return null;
        }
        if (type == typeof(GameObject))
        {
            return Child(parent, name);
        }
        if (type == typeof(Transform) || type == typeof(RectTransform))
        {
            return Child(parent, name).GetComponent<RectTransform>();
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            var go = Child(parent, name);
            // In a collection item, TxtPercent sits inside a new PercentBadge child.
            if (name == "TxtPercent" && parent.GetComponent<UICollectionItem>() != null)
            {
                go.transform.SetParent(Child(parent, "PercentBadge").transform);
            }
            var component = go.AddComponent(type);
            Fill(component);
            return component;
        }
        if (type == typeof(TextAsset))
        {
            // Read from DataFolder by field name, e.g. LocalizationData.json; a missing file
            // throws and stops the load.
            return new TextAsset(File.ReadAllText(Path.Combine(DataFolder, name + ".json")));
        }
        if (type == typeof(Sprite))
        {
            return NewSprite(256, 256);
        }
        if (type == typeof(Material))
        {
            // ShapeMaterial gets the Custom/DashedLine shader, every other material Custom/Line.
            return new Material(Shader.Find(name == "ShapeMaterial" ? "Custom/DashedLine" : "Custom/Line"));
        }
        if (type == typeof(AudioClip[]))
        {
            // Two mono clips of 4410 samples at 44100 Hz, a tenth of a second each; SoundManager
            // plays clips by these names.
            return new[] { "button", "gift_run_money" }.Select(clip => AudioClip.Create(clip, 4410, 1, 44100, false)).ToArray();
        }
        // The element type for arrays and List<T>; strings, numbers and other types give null and
        // are left unset.
        var element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (element == null)
        {
            return null;
        }
        // Items are built only for Unity-object elements whose field name has a count in
        // ListCounts.
        if (!typeof(UnityEngine.Object).IsAssignableFrom(element) || !ListCounts.TryGetValue(name, out var count))
        {
            // A list the scene leaves empty is an empty list, as Unity gives it.
            return type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type);
        }
        var items = Array.CreateInstance(element, count);
        for (int i = 0; i < count; i++)
        {
            // Each item is named field name plus index, so Stars gives Stars0, Stars1, Stars2.
            items.SetValue(Make(element, name == "spritesBG" ? name : name + i, parent), i);
        }
        return type.IsArray ? items : Activator.CreateInstance(type, items);
    }

    static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var type in types)
        {
            // Filling recurses: each added component may make children of its own.
            Fill(go.AddComponent(type));
        }
        return go;
    }

    static GameObject Prefab(string name, params Type[] types)
    {
        // Prefabs sit under EngineHost.AssetRoot rather than under any scene object.
        return Child(EngineHost.AssetRoot, name, types);
    }

    static GameObject ObjectOf(object made)
    {
        return made as GameObject ?? ((Component)made).gameObject;
    }

    static void Size(GameObject go, float width, float height)
    {
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    static void Group(params Toggle[] toggles)
    {
        // The group goes on the first toggle's parent, so at least one toggle is needed.
        var group = toggles[0].transform.parent.gameObject.AddComponent<ToggleGroup>();
        foreach (var toggle in toggles)
        {
            toggle.group = group;
        }
        toggles[0].isOn = true;
    }

    static void Wire(GameObject button, UnityEngine.Events.UnityAction handler)
    {
        button.AddComponent<Button>().onClick.AddListener(handler);
    }

    public static Sprite NewSprite(int width, int height)
    {
        // Blank texture of the given size, the whole of it used as the sprite, pivot at the
        // centre.
        return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// A new scene in the same process starts with none of the old scene's static event handlers.
    /// </summary>
    static void ClearStaticEvents()
    {
        // Types with open generic parameters are skipped, as their static fields can't be read or
        // set.
        foreach (var type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            // Writable static delegate fields only, which covers the fields behind static events;
            // readonly and const fields are left.
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral))
            {
                field.SetValue(null, null);
            }
        }
    }
}
