/*
 * Shows one collection as a reusable row in a recycling list. Init fills in the title, star total,
 * average percent and avatar from GameDataManager, and shows one of three play buttons. A click on
 * the row goes to one of two callbacks set by the owner: play when the collection is unlocked or
 * free, unlock otherwise. The title comes from the localization table first, then from
 * per-language values set on the item, then from the English title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UICollectionItem : RecycleItem
{
    /// <summary>
    /// Pairs a language with a title, used only when the localization table has no entry for the
    /// title.
    /// </summary>
    [Serializable]
    public struct CollectionNameByLanguage
    {
        public LanguageCode Code;
        public string Value;
    }

    public Action<int> OnButtonPlayClick;
    public Action<UICollectionItem, int> OnButtonUnlockClick;
    public GameObject BtnPlayFree;
    public GameObject BtnPlayWatchVideo;
    public GameObject BtnPlayPremium;
    public Image ImgCollection;
    public Text TxtCollectionTitle;
    public Text TxtStars;
    public Text TxtPercent;
    public List<CollectionNameByLanguage> CollectionTitles;

    /// <summary>
    /// Stored so that a click, which can come long after Init, acts on the collection this row
    /// shows now.
    /// </summary>
    int collectionId;

    public int CollectionId { get { return collectionId; } }

    protected override void Awake()
    {
        base.Awake();

        GetComponent<Button>().onClick.AddListener(() => {
            HandleOn_ButtonClick();
        });
    }

    public void Init(int collectionId)
    {
        this.collectionId = collectionId;
        var info = GameDataManager.SharedInstance.CollectionData[collectionId];
        var stars = GameDataManager.SharedInstance.Stars(collectionId);
        // A null star list counts as zero stars.
        var sumStars = stars != null ? stars.Sum() : 0;
        var percent = GameDataManager.SharedInstance.AveragePercents(collectionId);

        LocalizationTitle(info.Title);

        // The total is LevelCount from UILevelManager times STARS_PER_LEVEL, e.g. 12 stars with 10
        // levels at 3 stars each show 12/30.
        TxtStars.text = string.Format("{0}/{1}", sumStars, UILevelManager.SharedInstance.LevelCount * GameManager.STARS_PER_LEVEL);
        // The percent's parent box is hidden at 0 or below; F1 keeps one decimal, e.g. 45.26 shows
        // as 45.3%.
        TxtPercent.transform.parent.gameObject.SetActive(percent > 0f);
        TxtPercent.text = string.Format("{0:F1}%", percent);
        // The avatar is set inside the callback, whenever GetCollectionAvatar invokes it.
        GameDataManager.SharedInstance.GetCollectionAvatar(collectionId, sprite =>
        {
            ImgCollection.sprite = sprite;
        });

        // An unlocked collection always shows the free play button, whatever its type.
        if (GameDataManager.SharedInstance.IsUnlockCollection(collectionId))
        {
            BtnPlayFree.SetActive(true);
            BtnPlayWatchVideo.SetActive(false);
            BtnPlayPremium.SetActive(false);
            return;
        }

        // A type outside these three leaves the buttons as an earlier Init set them.
        if (info.Type == CollectionType.Free)
        {
            BtnPlayFree.SetActive(true);
            BtnPlayPremium.SetActive(false);
            BtnPlayWatchVideo.SetActive(false);
        }
        else if (info.Type == CollectionType.WatchVideo)
        {
            BtnPlayFree.SetActive(false);
            BtnPlayPremium.SetActive(false);
            BtnPlayWatchVideo.SetActive(true);
        }
        else if (info.Type == CollectionType.Premium)
        {
            BtnPlayFree.SetActive(false);
            BtnPlayPremium.SetActive(true);
            BtnPlayWatchVideo.SetActive(false);
        }
    }

    void HandleOn_ButtonClick()
    {
        // Uses the same rule as the button choice in Init: a locked WatchVideo or Premium
        // collection leads to unlock.
        if (GameDataManager.SharedInstance.IsUnlockCollection(collectionId) || GameDataManager.SharedInstance.CollectionData[collectionId].Type == CollectionType.Free)
        {
            // With no callback assigned, the click does nothing.
            if (OnButtonPlayClick != null)
            {
                OnButtonPlayClick(collectionId);
            }
        }
        else
        {
            if (OnButtonUnlockClick != null)
            {
                OnButtonUnlockClick(this, collectionId);
            }
        }
    }

    void LocalizationTitle(string englishTitle) {
        var localizationTitle = Singleton<LocalizationManager>.SharedInstance.GetLanguageWithKey(englishTitle);

        // A null or empty result falls back to the first CollectionTitles entry whose code matches
        // the current language, then to the English title.
        if (string.IsNullOrEmpty(localizationTitle)) {
            for (int j = 0; j < CollectionTitles.Count; j++) {
                if (CollectionTitles[j].Code == Singleton<LocalizationManager>.SharedInstance.CurrentLanguage) {
                    TxtCollectionTitle.text = CollectionTitles[j].Value;
                    return;
                }
            }

            TxtCollectionTitle.text = englishTitle;
        } else {
            TxtCollectionTitle.text = localizationTitle;
        }
    }
}
