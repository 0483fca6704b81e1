/*
 * Drives the in-game screen. It registers itself as the shared instance, wires the hint,
 * level-list and wheel buttons, and exposes helpers that other screens call while a level runs.
 * The levels button resets the game, slides this screen out and rebuilds the level list as it
 * slides in. PlayAddMoneyAnimation spawns pooled gems that fly to a target and credit money as
 * each one lands. ShowInGameElements decides whether the wheel button appears.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UIInGameManager : MonoBehaviour
{
	public static UIInGameManager SharedInstance;
	public UIScreenTransitioning Transitioner;
	public Button BtnHint;
	public Button BtnLevels;
	public Button BtnWheel;
	public Button BtnUserMoney;
	public Text TxtHintPrice;
	public CanvasGroup Halo;
	public GameObject GemPrefab;
	public Transform RunMoneyEndPos;
	public Slider SliderProgress;
	private float SHOW_STAR_DELAY_DURATION = 0.3f;
	private List<Tween> tweens = new List<Tween>();

	private void Awake()
	{
		UIInGameManager.SharedInstance = this;
		this.Transitioner.MovingRectTransform.gameObject.SetActive(false);
		this.BtnHint.onClick.AddListener(delegate
		{
			this.HandleOn_ButtonHintClick();
		});
		this.BtnLevels.onClick.AddListener(delegate
		{
			this.HandleOn_ButtonLevelsClick();
		});
		this.BtnWheel.onClick.AddListener(delegate
		{
			// The wheel button hides itself once pressed; ShowInGameElements decides whether it
			// appears again.
			this.BtnWheel.gameObject.SetActive(false);
			SpinGame.SharedInstance.Show();
		});
		this.BtnHint.gameObject.SetActive(true);
		this.BtnWheel.gameObject.SetActive(false);
	}

	private void Start()
	{
		this.TxtHintPrice.text = GameSettings.SharedInstance.PriceOfHint.ToString();
	}

	private void HandleOn_ButtonHintClick()
	{
		Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
		GameManager.SharedInstance.ShowHint_UserCall();
		AnalyticsManager.SharedInstance.TrackUIAction("HINT", GameSettings.SharedInstance.PriceOfHint.ToString());
	}

	private void HandleOn_ButtonLevelsClick()
	{
		Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
		GameManager.SharedInstance.Reset();
		UIInGameManager.SharedInstance.Transitioner.MoveOutToRight(0.3f);
		UIBottomBar.SharedInstance.Show();
		UILevelManager.SharedInstance.Transitioner.MoveInFromLeft(0.3f);
		// ReloadData rebuilds every cell from saved progress, so the list reflects the level just
		// left.
		UILevelManager.SharedInstance.ReloadData();
	}

	public void PlayAddMoneyAnimation(int money, float duration, Vector3 startPos, Vector3 endPos, int moneyPerItem = 1, Action finishCallback = null)
	{
		if (money == 0)
		{
			return;
		}
		int moneyAdded = 0;
		// There is one gem per moneyPerItem, rounded up, and never fewer than one; money 10 with
		// moneyPerItem 3 gives 4 gems.
		int gemCount = (money >= moneyPerItem) ? Mathf.CeilToInt((float)money / moneyPerItem) : 1;
		float delayTimeBetweenItems = 0.12f;
		endPos.z = 0f;
		for (int i = 0; i < gemCount; i++)
		{
			// Gems launch 0.12 s apart, and every landing callback shares moneyAdded, so the total
			// credited is capped at money.
			DOVirtual.DelayedCall(delayTimeBetweenItems * i, delegate
			{
				GameObject gem = PoolManager.SharedInstance.Spawn(this.GemPrefab.name, this.GemPrefab);
				gem.transform.position = startPos;
				gem.transform.localScale = this.GemPrefab.transform.localScale;
				gem.GetComponent<UIGemAnim>().StartAnimation(endPos, duration, delegate
				{
					// Full chunks are credited while they fit, and the last gem credits the
					// remainder: with 10 and 3 the gems add 3, 3, 3 and then 1. Only the full
					// chunks play the sound.
					if (moneyAdded + moneyPerItem <= money)
					{
						GameDataManager.SharedInstance.Money += moneyPerItem;
						moneyAdded += moneyPerItem;
						Singleton<SoundManager>.SharedInstance.PlaySound("gift_run_money", false, 1f);
					}
						else
					{
						GameDataManager.SharedInstance.Money += money - moneyAdded;
						moneyAdded = money;
					}
					// finishCallback runs once, when the running total reaches money.
					if (moneyAdded == money && finishCallback != null)
					{
						finishCallback();
					}
				});
			}, true);
		}
	}

	public void ShowInGameElements()
	{
		if (SpinGame.SharedInstance.CheckSpinnerAvailable())
		{
			if (!this.BtnWheel.gameObject.activeSelf)
			{
				this.BtnWheel.gameObject.SetActive(true);
				RectTransform wheelTransform = this.BtnWheel.GetComponent<RectTransform>();
				float x = wheelTransform.anchoredPosition.x;
				// Snaps the button to x 0, then after 2 s springs it back to its laid-out x over
				// 0.2 s; the activeSelf check keeps repeat calls from replaying this.
				wheelTransform.DOAnchorPosX(0f, 0f, false);
				wheelTransform.DOAnchorPosX(x, 0.2f, false).SetEase(Ease.OutBack).SetDelay(2f);
			}
		}
		else
		{
			this.BtnWheel.gameObject.SetActive(false);
		}
	}

	public void SetLevelProgress(float progress)
	{
		this.SliderProgress.value = progress;
	}

	public void SetButtonsInteraction(bool interactable)
	{
		UIInGameManager.SharedInstance.BtnLevels.interactable = interactable;
		UIInGameManager.SharedInstance.BtnWheel.interactable = interactable;
		UIInGameManager.SharedInstance.BtnUserMoney.interactable = interactable;
	}
}
