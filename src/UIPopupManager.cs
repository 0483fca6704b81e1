/*
 * A shared message popup. Show sets the text and the visible buttons and stores a callback; Ok or
 * Cancel hides the popup and passes true or false to that callback.
 */
using System;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupManager : MonoBehaviour
{
	public static UIPopupManager SharedInstance;
	public UIPopupAnimation PopupAnimation;
	public Button BtnOk;
	public Button BtnCancel;
	public Text TxtContent;
	private Action<bool> onClick;

	private void Awake()
	{
		UIPopupManager.SharedInstance = this;
		this.BtnOk.onClick.AddListener(delegate
		{
			this.HandleOn_ButtonOkClick();
		});
		this.BtnCancel.onClick.AddListener(delegate
		{
			this.HandleOn_ButtonCancelClick();
		});
	}

	public void Show(string content, bool isConfirmPopup = false, Action<bool> onClick = null)
	{
		PopupAnimation.ShowAnimation(null);
		this.onClick = onClick;
		TxtContent.text = content;
		// With isConfirmPopup set, only Ok is visible; otherwise both buttons are.
		if (isConfirmPopup)
		{
			this.BtnOk.gameObject.SetActive(true);
			this.BtnCancel.gameObject.SetActive(false);
		}
		else
		{
			this.BtnOk.gameObject.SetActive(true);
			this.BtnCancel.gameObject.SetActive(true);
		}
	}

	public void Hide()
	{
		this.PopupAnimation.HideAnimation(false, null);
		// Hide drops the callback, while the button handlers leave it stored until the next Show
		// replaces it.
		this.onClick = null;
	}

	private void HandleOn_ButtonOkClick()
	{
		Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
		this.PopupAnimation.HideAnimation(false, null);
		if (this.onClick != null)
		{
			this.onClick(true);
		}
	}

	private void HandleOn_ButtonCancelClick()
	{
		Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);
		this.PopupAnimation.HideAnimation(false, null);
		if (this.onClick != null)
		{
			this.onClick(false);
		}
	}
}
