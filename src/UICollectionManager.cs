/*
 * Runs the collection list screen, with this class as the data source of a recycling list. Two
 * toggles filter the list: every collection sorted by id, or only uncleared collections with at
 * least one star. Rows report play and unlock clicks back here. Play unlocks and records the
 * collection, loads its bundle, then slides this screen out and starts the latest level. Unlock
 * sends video collections to a video popup and other types to the premium popup. A successful
 * subscription unlocks every collection and redraws the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UICollectionManager : MonoBehaviour, IRecycleListDataSource
{
    enum FilterType {
        All,
        Playing
    }

    public static UICollectionManager SharedInstance;

    public UIScreenTransitioning Transitioner;
    public Button BtnBack;
    public RecycleList RecycleScrollRect;
    public GameObject CollectionItemPrefab;
    public Toggle TglAll;
    public Toggle TglPlaying;

    FilterType filterType;
    List<CollectionData> data;
    /// <summary>
    /// The subscription handler added for the last video collection clicked, kept so it can be
    /// removed before the next one is added.
    /// </summary>
    Action<bool> premiumUnlockHandler;

    void Awake()
    {
        SharedInstance = this;
        // Registers this class as the list's data source.
        RecycleScrollRect.Init(this, 80, 50, 0, RecycleList.BlockSelectMode.None);
        BtnBack.onClick.AddListener(() => {
            HandleOn_ButtonBackClick();
        });

        TglAll.onValueChanged.AddListener((isOn) => {
            HandleOn_ToggleOn(isOn, FilterType.All);
        });

        TglPlaying.onValueChanged.AddListener((isOn) => {
            HandleOn_ToggleOn(isOn, FilterType.Playing);
        });

        Transitioner.MovingRectTransform.gameObject.SetActive(false);
    }

    void Start()
    {
        // Adds to the subscription callback, beside the other screens' handlers.
        UIPremiumPopup.SharedInstance.OnSubscriptionFinish += (isSuccess) => {
            if (isSuccess) {
                UnLockAllCollection();
            }
        };
    }

    public void Init()
    {
        // Sorted by Id, so rows follow id order whatever order CollectionData holds.
        var sortedData = GameDataManager.SharedInstance.CollectionData.OrderBy(x => x.Id).ToList();
        Init(sortedData);
    }

    public void Init(List<CollectionData> data)
    {
        // NumberOfRow and CellForRowAtIndex read this list by row index.
        this.data = data;
        RecycleScrollRect.ClearList();
        // The list is cleared and reloaded, so it redraws from the new data.
        RecycleScrollRect.ReloadData();
    }

    public void Refresh()
    {
        FilterDataByType(filterType);
    }

    public void PlayCollection(int collectionId)
    {
        // Unlocks first, so a collection that has been played once stays unlocked.
        GameDataManager.SharedInstance.UnlockCollection(collectionId);
        GameDataManager.SharedInstance.RecentPlayCollectionId = collectionId;

        // The screen moves out and the level starts only in the callback that LoadBundle invokes;
        // cid is not read, and the captured collectionId is passed on.
        StartCoroutine(GameDataManager.SharedInstance.LoadBundle(collectionId, (cid) =>
        {
            Transitioner.MoveOutToLeft(0.3f);
            UILevelManager.SharedInstance.PlayLatestLevel(collectionId);
        }));
    }

    public string GetTitle(int collectionId)
    {
        // Looked up in every collection, as ids index them, whatever filter the list shows.
        return GameDataManager.SharedInstance.CollectionData[collectionId].Title;
    }

    void HandleOn_ToggleOn(bool isOn, FilterType type) {
        // A toggle turning off, or turning on for the filter already shown, does nothing, so a
        // switch reloads once.
        if (!isOn || type == filterType) {
            return;
        }

        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
        filterType = type;

        // filter data by type
        FilterDataByType(filterType);
    }

    /// <summary>
    /// All reloads every collection by id; Playing builds the list from the user's progress
    /// entries.
    /// </summary>
    void FilterDataByType(FilterType type) {
        if (type == FilterType.All) {
            Init();
        } else {
            var allCollectionData = GameDataManager.SharedInstance.CollectionData;
            // Example: user entries 3 (uncleared, 2 stars), 5 (uncleared, 0 stars) and 7 (cleared)
            // leave only collection 3.
            var unclearedCollections = GameDataManager.SharedInstance.UserCollectionData.Where(x => !x.IsClear).OrderBy(x => x.Id).ToList();
            var playingCollections = new List<CollectionData>();
            for (int i = 0; i < unclearedCollections.Count; i++) {
                // Each user entry is matched by Id against every collection, so rows follow the
                // user entries' sorted ids.
                for (int j = 0; j < allCollectionData.Count; j++) {
                    if (unclearedCollections[i].Id == allCollectionData[j].Id) {
                        var stars = unclearedCollections[i].Stars.Sum();
                        if (stars > 0) {
                            playingCollections.Add(allCollectionData[j]);
                        }
                    }
                }
            }

            Init(playingCollections);
        }
    }

    void HandleOn_ButtonBackClick()
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
        Transitioner.MoveOutToRight(0.3f);
        UIStartGameManager.SharedInstance.Transitioner.MoveInFromLeft(0.3f);
    }

    void HandleOnCollection_ButtonPlayClick(int collectionId)
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
        AnalyticsManager.SharedInstance.TrackCollectionAction(collectionId, "PLAY");
        PlayCollection(collectionId);
    }

    void HandleOnCollection_ButtonUnlockClick(UICollectionItem item, int collectionId)
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);

        var data = GameDataManager.SharedInstance.CollectionData;

        AnalyticsManager.SharedInstance.TrackCollectionAction(collectionId, "UNLOCK_CLICK");
        
        // Only WatchVideo goes to the video popup; Premium and any other locked type go straight
        // to the premium popup.
        if (data[collectionId].Type == CollectionType.WatchVideo) {
            UIUnlockCollectionPopup.SharedInstance.Show(collectionId, data[collectionId].Title);
            // Assigned rather than added, so only the last clicked collection's video result is
            // handled, and the captured row is the one redrawn.
            UIUnlockCollectionPopup.SharedInstance.OnWatchVideoFinish = (isSuccess) => {
                if (isSuccess) {
                    AnalyticsManager.SharedInstance.TrackCollectionAction(collectionId, "UNLOCK_SUCCESS_VIDEO");
                    UnlockACollection(item, collectionId);
                } else {
                    AnalyticsManager.SharedInstance.TrackCollectionAction(collectionId, "UNLOCK_FAIL_VIDEO");
                }
            };

            // Replaces only the handler of the collection clicked before, so the other screens' handlers stay.
            UIPremiumPopup.SharedInstance.OnSubscriptionFinish -= premiumUnlockHandler;
            premiumUnlockHandler = (isSuccess) => {
                if (isSuccess) {
                    AnalyticsManager.SharedInstance.TrackCollectionAction(collectionId, "UNLOCK_SUCCESS_PREMIUM");
                    UnLockAllCollection();
                } else {
                    AnalyticsManager.SharedInstance.TrackCollectionAction(collectionId, "UNLOCK_FAIL_PREMIUM");
                }
            };
            UIPremiumPopup.SharedInstance.OnSubscriptionFinish += premiumUnlockHandler;
        } else {
            UIPremiumPopup.SharedInstance.Show("COLLECTION_BUTTON_UNLOCK");
        }
    }

    /// <summary>
    /// Redraws only the clicked row, not the whole list.
    /// </summary>
    void UnlockACollection(UICollectionItem item, int collectionId) {
        GameDataManager.SharedInstance.UnlockCollection(collectionId);
        item.Init(collectionId);
    }

    void UnLockAllCollection() {
        var allCollections = GameDataManager.SharedInstance.CollectionData;

        // Unlocks each collection by its Id.
        for (int i = 0; i < allCollections.Count; i++) {
            GameDataManager.SharedInstance.UnlockCollection(allCollections[i].Id);
        }

        // Redraws the list under the filter toggle that is on.
        Refresh();
    }

    public int NumberOfRow()
    {
        // Needs data set by Init first.
        return this.data.Count;
    }

    public float HeightForRow()
    {
        // Every row has the same fixed height.
        return 223f;
    }

    public RecycleItem CellForRowAtIndex(int index)
    {
        // A reused cell keeps the callbacks set when it was created, so only new cells are wired
        // here.
        UICollectionItem myCell = RecycleScrollRect.GetReuseCell(string.Empty) as UICollectionItem;

        if (myCell == null)
        {
            GameObject collectionItem = Instantiate(CollectionItemPrefab);
            RectTransform rectTransform = collectionItem.GetComponent<RectTransform>();
            rectTransform.SetParent(RecycleScrollRect.content);
            // A zero x in sizeDelta makes the row as wide as the space between its anchors, while
            // the prefab's height is kept.
            rectTransform.sizeDelta = new Vector2(0, rectTransform.sizeDelta.y);
            myCell = collectionItem.GetComponent<UICollectionItem>();
            myCell.OnButtonPlayClick = HandleOnCollection_ButtonPlayClick;
            myCell.OnButtonUnlockClick = HandleOnCollection_ButtonUnlockClick;
        }

        // Init rewrites the labels, image and buttons, so a reused cell shows this row's
        // collection.
        myCell.Init(data[index].Id);

        return myCell;
    }
}
