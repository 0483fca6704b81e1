/*
 * Renders one cell of the level list. Init sets the cell's locked or unlocked look from saved
 * progress, and a press reports the stored level index through OnClick.
 */
using System;
using System.Collections.Generic;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UILevelItem : MonoBehaviour
{
	private const float FULL_FILL_AMOUNT = 1f;
	private const float DECREASE_FILL_AMOUNT_PER_A_STAR_MISSING = 0.2f;
	public Action<int> OnClick;
	public GameObject PanelUnlocked;
	public GameObject PanelLocking;
	public Image ImgLevel;
	public List<GameObject> Stars;
	public GameObject IconBoss;
	public GameObject IconGift;
	public Button BtnLevel;
	public Text TxtPercent;
	private int levelId;

	private void Awake()
	{
		this.BtnLevel.onClick.AddListener(delegate
		{
			Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
			if (this.OnClick != null)
			{
				this.OnClick(this.levelId);
			}
		});
	}

	public void Init(int levelId, bool unlocked, int starNumber, float percent, Sprite levelImg, bool isBossLevel, bool isGiftLevel)
	{
		this.levelId = levelId;
		this.BtnLevel.interactable = unlocked;
		this.IconBoss.SetActive(isBossLevel);
		this.IconGift.SetActive(isGiftLevel);
		if (unlocked)
		{
			this.PanelUnlocked.SetActive(true);
			this.PanelLocking.SetActive(false);
			this.ImgLevel.sprite = levelImg;
			this.ImgLevel.color = ((starNumber == 0) ? Color.black : Color.white);
			// Zero stars keeps full fill with a black tint; otherwise each missing star removes
			// 0.2 of the fill, so 1 of 3 stars gives 1 - 2 × 0.2 = 0.6.
			if (starNumber == 0 || starNumber == this.Stars.Count)
			{
				this.ImgLevel.fillAmount = FULL_FILL_AMOUNT;
			}
			else
			{
				this.ImgLevel.fillAmount = FULL_FILL_AMOUNT - (this.Stars.Count - starNumber) * DECREASE_FILL_AMOUNT_PER_A_STAR_MISSING;
			}
			for (int i = 0; i < this.Stars.Count; i++)
			{
				this.Stars[i].SetActive(i < starNumber);
			}
			// The label is hidden at 0%, but its text is still written.
			this.TxtPercent.gameObject.SetActive(percent > 0f);
			this.TxtPercent.text = $"{percent:F1}%";
		}
		else
		{
			// Locked cells only swap panels; the sprite, stars and percent keep whatever an
			// earlier Init set.
			this.PanelUnlocked.SetActive(false);
			this.PanelLocking.SetActive(true);
		}
	}
}
