/*
 * Shows one modal message with optional Yes and No buttons and a close button, and reports the
 * user's choice through a callback once the hide animation ends. Show stores the callback and sets
 * the texts and button visibility. Each button handler plays a sound and calls HidePopup, which
 * turns the buttons off inside the animation's completion delegate and then invokes the stored
 * callback, with true only for Yes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System;

namespace ElvoZa
{
    public class Popup : Singleton<Popup>
    {
        public Text txtContent;
        public Text txtTitle;
        public GameObject btnYes;
        public GameObject btnNo;
        public GameObject btnClose;
        public GameObject btnPanel;

        /// <summary>
        /// Only the latest callback is kept, so calling Show again before hiding replaces the
        /// earlier one.
        /// </summary>
        Action<bool> _callback = null;
        public UIPopupAnimation _popupAnim;
        bool _isConfirmPopup = false;

        public void Show(string title, string content, bool isShowOk = false, bool isShowCancle = false, bool isPlayAnim = true, bool isAllowClose = true,System.Action<bool> callback = null)
        {
            _callback = callback;
            // A popup counts as a confirmation when either Yes or No is shown, and such popups
            // never get the close button: with isShowOk true, btnClose stays hidden even if
            // isAllowClose is true.
            _isConfirmPopup = isShowOk || (isShowCancle == true);
            if (txtContent != null)
                txtContent.text = content;
            if (txtTitle != null)
                txtTitle.text = title;
            btnPanel.SetActive(isShowOk || isShowCancle);
            btnYes.SetActive(isShowOk);
            btnNo.SetActive(isShowCancle);
            if (isPlayAnim)
                _popupAnim.ShowAnimation();
            btnClose.SetActive(!_isConfirmPopup && isAllowClose);
        }
        public void HidePopup(bool isChooseOk = false)
        {
            _popupAnim.HideAnimation(false, delegate()
            {
				btnYes.SetActive(false);
				btnNo.SetActive(false);
				btnPanel.SetActive(false);
                // The callback runs only after the animation completes, with the buttons already
                // deactivated.
                if (_callback != null)
                    _callback.Invoke(isChooseOk);
            });
        }
		
        public void HandleOnButton_CloseClicked()
        {
            Singleton<SoundManager>.SharedInstance.PlaySound("button");
            btnClose.SetActive(false);
            HidePopup(false);
        }

		public void HandleOnButton_YesClicked()
		{
			Singleton<SoundManager>.SharedInstance.PlaySound("button");
			HidePopup(true);
		}

		public void HandleOnButton_NoClicked()
		{
			Singleton<SoundManager>.SharedInstance.PlaySound("button");
			HidePopup(false);
		}
    }
}//namespace ElvoZa
