/*
 * Runs a fading popup that offers to unlock a collection either by watching a rewarded video or by
 * subscribing. The video result, success or not, goes out through OnWatchVideoFinish. The premium
 * choice hands over to UIPremiumPopup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ElvoZa;

public class UIUnlockCollectionPopup : MonoBehaviour
{
    private const float SHOW_ANIM_TIME = 0.3f;
    public static UIUnlockCollectionPopup SharedInstance;

    public Action<bool> OnWatchVideoFinish;

    public GameObject Content;
    public CanvasGroup CVGroup;
    public Image ImgCollectionImage;
    public Text TxtCollectionName;
    public Button BtnPremium;
    public Button BtnWatchVideo;
    public Button BtnWatchVideoLoading;
    public Button BtnClose;

    private void Awake()
    {
        SharedInstance = this;
        BtnWatchVideo.onClick.AddListener(() =>
        {
            HandleOn_ButtonWatchAVideoClick();
        });
        BtnPremium.onClick.AddListener(() =>
        {
            HandleOn_ButtonPremiumClick();
        });
        BtnClose.onClick.AddListener(() =>
        {
            HandleOn_ButtonCloseClick();
        });
        // Starts hidden and fully transparent so the first Show fades in from nothing.
        Content.SetActive(false);
        CVGroup.alpha = 0;
        // Keeps the watch and loading buttons in step with ad availability while the popup exists;
        // OnDestroy removes the handler.
        AdManager.SharedInstance.OnRewardedVideoAvailable += SetButtonState;
    }

    private void OnDestroy()
    {
        AdManager.SharedInstance.OnRewardedVideoAvailable -= SetButtonState;
    }

    private void SetButtonState()
    {
        BtnWatchVideo.gameObject.SetActive(AdManager.SharedInstance.IsRewardedAvailable);
        BtnWatchVideoLoading.gameObject.SetActive(!AdManager.SharedInstance.IsRewardedAvailable);
    }

    public void Show(int collectionId, string collectionName)
    {
        SetButtonState();
        // The avatar arrives through a callback, so the image may change after the popup is
        // already visible.
        GameDataManager.SharedInstance.GetCollectionAvatar(collectionId, (sprite) =>
        {
            ImgCollectionImage.sprite = sprite;
        });
        TxtCollectionName.text = collectionName;
        // The close button appears only half a second after the fade-in starts.
        BtnClose.gameObject.SetActive(false);
        Content.SetActive(true);
        CVGroup.DOFade(1f, SHOW_ANIM_TIME);
        DOVirtual.DelayedCall(0.5f, () =>
        {
            BtnClose.gameObject.SetActive(true);
        });
    }

    private void Hide()
    {
        CVGroup.DOFade(0, SHOW_ANIM_TIME).OnComplete(() =>
        {
            Content.SetActive(false);
        });
    }

    private void HandleOn_ButtonWatchAVideoClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        // Content is switched off at once, without the fade, before the video plays. The handler
        // is assigned, replacing any earlier one.
        Content.SetActive(false);
        AdManager.SharedInstance.OnShowRewardVideoFinished = (isSuccess) =>
        {
            if (OnWatchVideoFinish != null)
                OnWatchVideoFinish(isSuccess);
        };
        AdManager.SharedInstance.ShowRewardVideo();
        AnalyticsManager.SharedInstance.TrackShowAd("REWARD_VIDEO", "UNLOCK_COLLECTION_POPUP");
    }

    private void HandleOn_ButtonPremiumClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Hide();
        UIPremiumPopup.SharedInstance.Show("UNLOCK_COLLECTION_POPUP");
    }

    private void HandleOn_ButtonCloseClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Hide();
    }
}
