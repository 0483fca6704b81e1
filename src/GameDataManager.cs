/*
 * Keeps the player's progress and coins in PlayerPrefs, and keeps the list of level collections in
 * a JSON file in persistent storage. At Start, saved progress is read and the cached list is
 * loaded. Each not-yet-cached collection's bundle is opened once to store its avatar as a PNG. In
 * parallel, the server list is fetched; collections missing locally are downloaded, their avatars
 * saved and the cache file rewritten. Both paths end by initialising the collection UI. Level
 * prefabs are loaded on demand with LoadBundle and released with UnloadAllBundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ElvoZa;
using Newtonsoft.Json;
using System.Text;

/// <summary>
/// Asset type held in each collection bundle; the first one found supplies the avatar and the
/// normal and boss level prefabs.
/// </summary>
[Serializable]
public class ScriptableCollectionData : ScriptableObject
{
    public Sprite Avatar;

    public List<GameObject> Levels;

    public List<GameObject> BossLevels;
}

public class GameDataManager : MonoBehaviour
{
    /// <summary>
    /// Invoked with the new balance after each Money write has been saved.
    /// </summary>
    public Action<int> OnMoneyChange;
    public static GameDataManager SharedInstance;

    private const string GAME_USER_COLLECTION_DATA_KEY = "GAME_USER_COLLECTION_DATA_KEY";

    private const string GAME_USER_MONEY_KEY = "GAME_USER_MONEY_KEY";

    private const string COLLECTION_BUNDLE_PREFIX = "collection_";

    private const string CHECK_DATA_PAUSE_APP_KEY = "CHECK_DATA_PAUSE_APP_KEY";

    /// <summary>
    /// Resuming after more than this many seconds in the background triggers a fresh server fetch.
    /// </summary>
    private const int TIME_PAUSE_APP_TO_SHOW_CHECK_DATA = 300; // Seconds

    public TextAsset DefaultCollections;

    [SerializeField]
    
    private List<CollectionData> collectionData;

    public int RecentPlayCollectionId
    {
        // Defaults to collection 0. The setter does not call Save, so the value reaches disk with
        // the next PlayerPrefs.Save.
        get { return PlayerPrefs.GetInt("GAME_RECENT_PLAY_COLLECTION_ID", 0); }
        set { PlayerPrefs.SetInt("GAME_RECENT_PLAY_COLLECTION_ID", value); }
    }

    [SerializeField]
    private List<UserCollectionData> userCollectionData;

    public int Money
    {
        get
        {
            return PlayerPrefs.GetInt(GAME_USER_MONEY_KEY, 0);
        }
        set
        {
            PlayerPrefs.SetInt(GAME_USER_MONEY_KEY, value);
            PlayerPrefs.Save();
            if(OnMoneyChange != null)
            {
                OnMoneyChange(value);
            }
        }
    }

    public List<CollectionData> CollectionData
    {
        get { return collectionData; }
    }

    public List<UserCollectionData> UserCollectionData
    {
        get { return userCollectionData; }
    }

    
    private AssetBundle currentCollectionBundle;

    private string JsonCachedPath
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, "cached_collection.json");
        }
    }

    private void Awake()
    {
        SharedInstance = this;
    }

    void Start()
    {
        // Progress is read first because every unlock and star query searches userCollectionData.
        // LoadCollectionsFromCache fills collectionData before its first yield, so the server
        // result is always merged into a loaded list.
        LoadUserData();
        StartCoroutine(LoadCollectionsFromCache());
        StartCoroutine(HttpRequestManager.SharedInstance.GetGameData((result) => {
            StartCoroutine(HandleOn_GetGameDataFinish(result));
        }));
    }

    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            // The pause moment is stored as DateTime.ToBinary text so it can be compared on
            // resume.
            PlayerPrefs.SetString(CHECK_DATA_PAUSE_APP_KEY, DateTime.Now.ToBinary().ToString());
            PlayerPrefs.Save();
        }
        else if (HttpRequestManager.SharedInstance.IsNetworkReachability())
        {
            var pauseTimeBinary = PlayerPrefs.GetString(CHECK_DATA_PAUSE_APP_KEY, string.Empty);
            // With no stored pause time the elapsed time is zero, so no fetch happens. A resume
            // 360 seconds after pausing exceeds 300 and fetches again.
            var pauseTime = !string.IsNullOrEmpty(pauseTimeBinary) ? DateTime.FromBinary(Convert.ToInt64(pauseTimeBinary))
                    : DateTime.Now;

            if (DateTime.Now.Subtract(pauseTime).TotalSeconds > TIME_PAUSE_APP_TO_SHOW_CHECK_DATA)
            {
                Debug.Log("Check new data");
                StartCoroutine(HttpRequestManager.SharedInstance.GetGameData((result) =>
                {
                    StartCoroutine(HandleOn_GetGameDataFinish(result));
                }));
            }
        }
    }

    /// <summary>
    /// Records a finished level for a collection that must already be unlocked; a run with zero
    /// stars records nothing. A level index at or past the end appends one entry, so levels are
    /// expected to be cleared in order. Stars and percent each keep their best value separately: a
    /// stored 2 stars at 70 plus a run of 1 star at 90 gives 2 stars at 90. The whole progress list
    /// is then saved.
    /// </summary>
    public void ClearLevel(int collectionId, int levelId, int starsCount, float percent)
    {
        if (starsCount == 0)
        {
            return;
        }

        var collection = GetUserCollection(collectionId);
        if(levelId >= collection.Stars.Count)
        {
            collection.Stars.Add(starsCount);
            collection.Percents.Add(percent);
        }

        if(collection.Percents[levelId] < percent)
        {
            collection.Percents[levelId] = percent;
        }

        if(collection.Stars[levelId] < starsCount)
        {
            collection.Stars[levelId] = starsCount;
        }

        PlayerPrefs.SetString(GAME_USER_COLLECTION_DATA_KEY, CommonUtils.SerializeObject(userCollectionData));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Adding an entry is what unlocks a collection; calling again for an unlocked id changes
    /// nothing and skips the save.
    /// </summary>
    public void UnlockCollection(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if(collection == null)
        {
            userCollectionData.Add(new UserCollectionData()
            {
                Id = collectionId
            });

            PlayerPrefs.SetString(GAME_USER_COLLECTION_DATA_KEY, CommonUtils.SerializeObject(userCollectionData));
            PlayerPrefs.Save();
        }
    }

    public bool IsUnlockCollection(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        return collection != null;
    }

    public void ClearCollection(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if(collection != null)
        {
            collection.IsClear = true;
            PlayerPrefs.SetString(GAME_USER_COLLECTION_DATA_KEY, CommonUtils.SerializeObject(userCollectionData));
            PlayerPrefs.Save();
        }
    }

    public bool IsClearCollection(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            return collection.IsClear;
        }
        return false;
    }

    public void ReceiveCollectionGift(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            collection.IsReceiveGift = true;
            PlayerPrefs.SetString(GAME_USER_COLLECTION_DATA_KEY, CommonUtils.SerializeObject(userCollectionData));
            PlayerPrefs.Save();
        }
    }

    public bool IsReceiveCollectionGift(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            return collection.IsReceiveGift;
        }
        return false;
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, or null when the collection is locked.
    /// </summary>
    public List<int> Stars(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            return collection.Stars;
        }
        return null;
    }

    public float AveragePercents(int collectionId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            // Only played levels have entries, so unplayed ones count as zero: percents 80 and 60
            // with a LevelCount of 4 give 35.
            return collection.Percents.Sum() / UILevelManager.SharedInstance.LevelCount;
        }
        return 0;
    }

    /// <summary>
    /// Locked collections and levels with no entry yet both read as 0.
    /// </summary>
    public float Percent(int collectionId, int levelId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            if(collection.Percents.Count > levelId)
            {
                return collection.Percents[levelId];
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Same rule as Percent: a locked collection or an unplayed level gives 0 stars.
    /// </summary>
    public int Star(int collectionId, int levelId)
    {
        var collection = GetUserCollection(collectionId);
        if (collection != null)
        {
            if(collection.Stars.Count > levelId)
            {
                return collection.Stars[levelId];
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Linear search by Id. A null result means the collection is not unlocked, which every public
    /// query above treats as locked.
    /// </summary>
    private UserCollectionData GetUserCollection(int collectionId)
    {
        for(int i = 0; i < userCollectionData.Count; i++)
        {
            if(userCollectionData[i].Id == collectionId)
            {
                return userCollectionData[i];
            }
        }
        return null;
    }

    private void LoadUserData()
    {
        var json = PlayerPrefs.GetString(GAME_USER_COLLECTION_DATA_KEY, string.Empty);
        // With no saved progress, as on first launch, the list starts empty and every collection
        // is locked.
        if (string.IsNullOrEmpty(json))
        {
            userCollectionData = new List<UserCollectionData>();
        }
        else
        {
            userCollectionData = CommonUtils.DeserializeObject<List<UserCollectionData>>(json);
        }
    }

    private IEnumerator LoadCollectionsFromCache()
    {
        string jsonContent = string.Empty;
        // The first launch copies the bundled default list to the persistent file, so every later
        // launch, and every rewrite by HandleOn_GetGameDataFinish, goes through that file.
        if (File.Exists(JsonCachedPath))
        {
            jsonContent = File.ReadAllText(JsonCachedPath);
        }
        else
        {
            jsonContent = DefaultCollections.text;
            File.WriteAllText(JsonCachedPath, jsonContent);
        }

        collectionData = CommonUtils.DeserializeObject<List<CollectionData>>(jsonContent);

        for (int i = 0; i < collectionData.Count; i++)
        {
            // Each bundle not yet marked cached is opened once from streaming assets through the
            // version-keyed cache, only to save its avatar. A load error leaves IsCached false.
            if (!collectionData[i].IsCached)
            {
                string bundleUrl = CommonUtils.GetStreamingAssetPath(collectionData[i].BundleAndroid);
                using (WWW bundleWWW = WWW.LoadFromCacheOrDownload(bundleUrl, collectionData[i].Version))
                {
                    yield return bundleWWW;
                    if (string.IsNullOrEmpty(bundleWWW.error))
                    {
                        var avatar = bundleWWW.assetBundle.LoadAllAssets<ScriptableCollectionData>()[0].Avatar;
                        SaveCollectionAvatar(collectionData[i].Id, avatar);

                        collectionData[i].IsCached = true;

                        // Unload(false) drops the bundle but keeps the avatar already loaded from
                        // it, which SaveCollectionAvatar has encoded by this point.
                        bundleWWW.assetBundle.Unload(false);

                        Tracer.Log("LOADED::" + bundleUrl);
                    }
                }
            }
        }

        // Runs only after every bundle in the list has been tried.
        UICollectionManager.SharedInstance.Init();
    }

    /// <summary>
    /// Loads one collection's bundle, copies its level prefab lists into the entry at index
    /// collectionId, then calls finishCallback with that id. The bundle stays open in
    /// currentCollectionBundle because the prefabs come from it, until UnloadAllBundles releases
    /// it.
    /// </summary>
    public IEnumerator LoadBundle(int collectionId, Action<int> finishCallback)
    {
        var bundleUrl = collectionData[collectionId].BundleAndroid;
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleUrl, collectionData[collectionId].Version))
        {
            yield return www;
            // Without its bundle the collection has no levels to play, so the screen stays.
            if (!string.IsNullOrEmpty(www.error))
            {
                Tracer.LogError(www.error);
                yield break;
            }
            currentCollectionBundle = www.assetBundle;
            AssetBundleRequest request = currentCollectionBundle.LoadAllAssetsAsync<ScriptableCollectionData>();
            yield return request;
            // request.asset is the first loaded asset, the same one LoadCollectionsFromCache reads
            // at index 0.
            ScriptableCollectionData script = request.asset as ScriptableCollectionData;
            collectionData[collectionId].Levels = script.Levels;
            collectionData[collectionId].BossLevels = script.BossLevels;
            if (finishCallback != null)
            {
                finishCallback(collectionId);
            }
        }
    }

    /// <summary>
    /// Unload(true) also destroys the prefabs taken from the bundle. The level lists are cleared
    /// after it and should not be used again until LoadBundle runs for that collection.
    /// </summary>
    public void UnloadAllBundles(int collectionId)
    {
        if (currentCollectionBundle != null)
        {
            currentCollectionBundle.Unload(true);
        } 
        collectionData[collectionId].Levels.Clear();
        collectionData[collectionId].BossLevels.Clear();
        Resources.UnloadUnusedAssets();

    }

    private IEnumerator HandleOn_GetGameDataFinish(List<CollectionData> newData)
    {
        // A null list changes nothing, and the UI is not re-initialised.
        if (newData == null)
        {
            yield break;
        }

        for (int i = 0; i < newData.Count; i++)
        {
            // Only ids absent from the local list are downloaded, so changes to collections
            // already known are not picked up here.
            if (collectionData.Select(x => x.Id).Contains(newData[i].Id))
            {
                continue;
            }

            string bundleUrl = newData[i].BundleAndroid;
            using (WWW www = WWW.LoadFromCacheOrDownload(bundleUrl, newData[i].Version))
            {
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    AssetBundle bundle = www.assetBundle;
                    AssetBundleRequest request = bundle.LoadAllAssetsAsync<ScriptableCollectionData>();
                    yield return request;
                    ScriptableCollectionData script = request.asset as ScriptableCollectionData;
                    SaveCollectionAvatar(newData[i].Id, script.Avatar);
                    newData[i].IsCached = true;
                    collectionData.Add(newData[i]);
                    // The cache file is rewritten after each added collection, so one that fails
                    // later in the loop does not lose the earlier ones.
                    File.WriteAllText(JsonCachedPath, CommonUtils.SerializeObject(collectionData));

                    Tracer.LogWarning("DOWNLOADED_COLLECTION::" + newData[i].Title);

                    bundle.Unload(false);
                    Resources.UnloadUnusedAssets();
                }
            }
        }

        Resources.UnloadUnusedAssets();
        UICollectionManager.SharedInstance.Init();        
    }

     public void GetSprite(string spriteId, Action<Sprite> finishCallback)
    {
        // Reads the PNG saved under the MD5 of spriteId and hands a sprite to finishCallback
        // synchronously. A missing file makes ReadAllBytes throw, which GetCollectionAvatar and
        // GetLevelImage turn into a null callback.
        string spriteKey = TextureManager.CalculateMD5Hash(spriteId);
        string filePath = TextureManager.FilePath(spriteKey);
        byte[] byteTexture = File.ReadAllBytes(filePath);
        if (byteTexture != null)
        {
            // The 2×2 size is only a starting size: LoadImage resizes the texture to the image,
            // and the sprite's pivot is its bottom-left corner.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(byteTexture);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            finishCallback(sprite);
        }
    }

    public void SaveSprite(string spriteId, Sprite sprite)
    {
        string spriteKey = TextureManager.CalculateMD5Hash(spriteId);
        string filePath = TextureManager.FilePath(spriteKey);
        // An existing file is never overwritten, so the first image saved for an id is the one
        // kept.
        if (!File.Exists(filePath))
        {
            Directory.CreateDirectory(TextureManager.SavePath());
            File.WriteAllBytes(filePath, sprite.texture.EncodeToPNG());
        }
    }


    public void GetCollectionAvatar(int collectionId, Action<Sprite> finishCallback)
    {
        try
        {
            // Collection 3 maps to collection_avatar_3. The catch covers a missing file or a
            // failed read.
            string spriteId = COLLECTION_BUNDLE_PREFIX + "avatar_" + collectionId;

            GetSprite(spriteId, finishCallback);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            finishCallback(null);
        }
    }

    public void SaveCollectionAvatar(int collectionId, Sprite sprite)
    {
        string spriteId = COLLECTION_BUNDLE_PREFIX + "avatar_" + collectionId;

        SaveSprite(spriteId, sprite);
    }

    public void GetLevelImage(int collectionId, int levelId, Action<Sprite> finishCallback)
    {
        try
        {
            // Collection 3, level 7 maps to collection_3_level_7, so level images and avatars
            // never share a key.
            string spriteId = string.Format("collection_{0}_level_{1}", collectionId, levelId);

            GetSprite(spriteId, finishCallback);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            finishCallback(null);
        }
    }

    public void SaveLevelImage(int collectionId, int levelId, Sprite sprite)
    {
        string spriteId = string.Format("collection_{0}_level_{1}", collectionId, levelId);

        SaveSprite(spriteId, sprite);
    }
}
