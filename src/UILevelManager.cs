/*
 * Shows the levels of one collection and starts them. Init fills each cell from saved stars and
 * percentages, hooks its click to PlayLevel and scrolls to the current level; ReloadData repeats
 * this for the stored collection. PlayLevel and PlayNextLevel record the running level index and
 * ask the game manager to build that level. The back button and the end of a collection return to
 * the collection screen and unload that collection's bundles.
 */
using System.Collections.Generic;
using DG.Tweening;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UILevelManager : MonoBehaviour
{
	public static UILevelManager SharedInstance;
	public UIScreenTransitioning Transitioner;
	public Button BtnBack;
	public Text TxtCollectionName;
	public ScrollRect SRLevel;
	public GridLayoutGroup ScrollViewContentGroup;
	public List<UILevelItem> LevelItems;
	private int collectionId;
	/// <summary>
	/// Stays -1 until a level is played, so calling PlayNextLevel first starts at level 0.
	/// </summary>
	private int levelId = -1;

	public int LevelCount => this.LevelItems.Count;

	private void Awake()
	{
		UILevelManager.SharedInstance = this;
		this.BtnBack.onClick.AddListener(delegate
		{
			this.HandleOn_ButtonBackClick();
		});
		this.Transitioner.MovingRectTransform.gameObject.SetActive(false);
	}

	public void Init(int collectionId)
	{
		this.collectionId = collectionId;
		CollectionData collectionData = GameDataManager.SharedInstance.CollectionData[collectionId];
		this.TxtCollectionName.text = collectionData.Title;
		List<int> list = GameDataManager.SharedInstance.Stars(collectionId);
		// The length of the saved stars list counts the cleared levels; a missing list counts as
		// none.
		int clearedCount = (list != null) ? list.Count : 0;
		for (int i = 0; i < this.LevelItems.Count; i++)
		{
			// Cleared levels plus the next one are open, so 3 cleared levels unlock indexes 0 to
			// 3.
			bool unlocked = i < clearedCount + 1;
			int starNumber = GameDataManager.SharedInstance.Star(collectionId, i);
			float percent = GameDataManager.SharedInstance.Percent(collectionId, i);
			// Levels is indexed by cell, so it needs at least as many entries as there are cells.
			Sprite sprite = collectionData.Levels[i].GetComponent<Image>().sprite;
			bool isBossLevel = GetLevelType(collectionId, i) == LEVEL_TYPE.LEVEL_BOSS;
			bool isGiftLevel = IsGiftLevel(collectionId, i);
			this.LevelItems[i].Init(i, unlocked, starNumber, percent, sprite, isBossLevel, isGiftLevel);
			// The handler is assigned rather than added, so repeated Init calls do not stack
			// handlers.
			this.LevelItems[i].OnClick = PlayLevel;
		}
		ScrollToPlayingLevel();
	}

	public void ReloadData()
	{
		Init(collectionId);
	}

	private void ScrollToPlayingLevel()
	{
		List<int> list = GameDataManager.SharedInstance.Stars(collectionId);
		int clearedCount = (list == null) ? 0 : list.Count;
		// Targets the last cleared level, or the first level when none are cleared.
		int playingIndex = (clearedCount > 0) ? (clearedCount - 1) : 0;
		RectTransform cellTransform = this.LevelItems[playingIndex].GetComponent<RectTransform>();
		// The offset is the cell's distance from the content top less 30, minus half or the full
		// cell height for a centre or bottom pivot. For example, y -450 with a centre pivot and
		// height 200 gives 320, which is then capped at content height minus viewport height.
		float scrollOffset = Mathf.Abs(cellTransform.anchoredPosition.y) - 30f;
		float maxScrollOffset = this.SRLevel.content.rect.height - this.SRLevel.GetComponent<RectTransform>().rect.height;
		if (cellTransform.pivot.y == 0.5f)
		{
			scrollOffset -= cellTransform.rect.height / 2f;
		}
		if (cellTransform.pivot.y == 0f)
		{
			scrollOffset -= cellTransform.rect.height;
		}
		if (scrollOffset > maxScrollOffset)
		{
			scrollOffset = maxScrollOffset;
		}
		this.SRLevel.content.anchoredPosition = new Vector2(this.SRLevel.content.anchoredPosition.x, scrollOffset);
	}

	public void PlayLatestLevel(int collectionId)
	{
		Init(collectionId);
		List<int> list = GameDataManager.SharedInstance.Stars(collectionId);
		int clearedCount = (list != null) ? list.Count : 0;
		// When every level is cleared, the list is shown instead of starting a level.
		if (clearedCount == GameDataManager.SharedInstance.CollectionData[collectionId].Levels.Count)
		{
			UILevelManager.SharedInstance.Transitioner.MoveInFromRight(0.3f);
		}
		else
		{
			// clearedCount is also the index of the first uncleared level.
			PlayLevel(clearedCount);
		}
	}

	public void PlayNextLevel()
	{
		if (levelId + 1 < GameDataManager.SharedInstance.CollectionData[collectionId].Levels.Count)
		{
			levelId++;
			GameManager.SharedInstance.InitLevel(GetLevelType(collectionId, levelId), collectionId, levelId, 0);
		}
		else
		{
			UIInGameManager.SharedInstance.Transitioner.MoveOutToRight(0.3f);
			UICollectionManager.SharedInstance.Transitioner.MoveInFromLeft(0.3f);
			UICollectionManager.SharedInstance.Refresh();
			GameDataManager.SharedInstance.UnloadAllBundles(collectionId);
			UIBottomBar.SharedInstance.Show();
			// The rate popup waits 0.5 s, ignoring time scale, and appears only if this version
			// has not been rated yet.
			DOVirtual.DelayedCall(0.5f, delegate
			{
				if (!Singleton<UIRatePopup>.SharedInstance.IsRateForThisVersion)
				{
					Singleton<UIRatePopup>.SharedInstance.Show();
				}
			}, true);
		}
	}

	private void PlayLevel(int levelId)
	{
		this.levelId = levelId;
		Transitioner.MoveOutToLeft(0.3f);
		UIInGameManager.SharedInstance.Transitioner.MoveInFromRight(0.3f);
		UIInGameManager.SharedInstance.ShowInGameElements();
		UIBottomBar.SharedInstance.Hide();
		GameManager.SharedInstance.InitLevel(GetLevelType(collectionId, levelId), collectionId, levelId, 0);
	}

	private void HandleOn_ButtonBackClick()
	{
		Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
		Transitioner.MoveOutToRight(0.3f);
		UICollectionManager.SharedInstance.Transitioner.MoveInFromLeft(0.3f);
		UICollectionManager.SharedInstance.Refresh();
		GameDataManager.SharedInstance.UnloadAllBundles(collectionId);
		UIBottomBar.SharedInstance.Show();
	}

	public LEVEL_TYPE GetLevelType(int collectionId, int levelId)
	{
		// Only the last index is a boss level; every other index is normal.
		if (levelId == GameDataManager.SharedInstance.CollectionData[collectionId].Levels.Count - 1)
		{
			return LEVEL_TYPE.LEVEL_BOSS;
		}
		return LEVEL_TYPE.LEVEL_NORMAL;
	}

	public bool IsGiftLevel(int collectionId, int levelId)
	{
		return GameDataManager.SharedInstance.CollectionData[collectionId].CollectionGift.LevelIndex == levelId;
	}
}
