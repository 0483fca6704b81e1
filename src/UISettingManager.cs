/*
 * Runs the settings screen: its buttons and toggles lead to sound, language, feedback, rating and
 * premium actions. It shows a VIP badge or a subscribe button depending on the premium flag.
 * Premium-only actions open UIPremiumPopup with a source tag for players who are not premium.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElvoZa;

public class UISettingManager : MonoBehaviour
{
    public static UISettingManager SharedInstance;

    public GameObject Content;

    public Button BtnChangeBG;
    public Button BtnFeedback;
    public Button BtnRestore;
    public Button BtnRateUs;
    public Button BtnSubscription;
    public GameObject ImageVIP;

    public Toggle TglSound;
    public Toggle TglNotification;

    public List<LocalizationToggle> TglLanguages;

    private void Awake()
    {
        SharedInstance = this;
        BtnChangeBG.onClick.AddListener(() =>
        {
            HandleOn_ButtonChangeBGClick();
        });
        BtnFeedback.onClick.AddListener(() =>
        {
            HandleOn_ButtonFeedbackClick();
        });
        BtnRestore.onClick.AddListener(() =>
        {
            HandleOn_ButtonRestoreIAPClick();
        });
        BtnRateUs.onClick.AddListener(() =>
        {
            HandleOn_ButtonRateUsClick();
        });
        BtnSubscription.onClick.AddListener(() =>
        {
            HandleOn_ButtonSubscriptionClick();
        });
        TglSound.onValueChanged.AddListener((bool isOn) =>
        {
            HandleOn_ToggleSoundClick(isOn);
        });
        TglNotification.onValueChanged.AddListener((bool isOn) =>
        {
            HandleOn_ToggleNotificationClick(isOn);
        });

        // Each language toggle reports its own code when switched on, and that code goes straight
        // to LocalizationManager.
        for (int i = 0; i < TglLanguages.Count; i++)
        {
            TglLanguages[i].OnToggleOn += (languageCode) =>
            {
                LocalizationManager.SharedInstance.SwitchLanguage(languageCode);
            };
        }
    }

    /// <summary>
    /// Subscribing to other singletons here rather than in Awake relies on their Awake having run
    /// first; UIPremiumPopup sets its SharedInstance in Awake.
    /// </summary>
    private void Start()
    {
        UIBottomBar.SharedInstance.OnChangeTab += (tabType) =>
        {
            if (tabType == UIBottomBar.TabType.Setting)
            {
                // Re-syncs the toggle from SoundManager each time the Setting tab opens. If the
                // value changes, Unity raises onValueChanged, which plays the click sound and
                // writes the same mute state back.
                TglSound.isOn = !SoundManager.SharedInstance.IsMute;
            }
        };

        UIPremiumPopup.SharedInstance.OnSubscriptionFinish += (isPremium) =>
        {
            EnablePremiumUI(isPremium);
        };
        // Sets the starting state from the stored flag; later changes arrive through
        // OnSubscriptionFinish.
        EnablePremiumUI(UIPremiumPopup.SharedInstance.IsPremiumUser);
    }

    private void EnablePremiumUI(bool isPremium)
    {
        ImageVIP.SetActive(isPremium);
        BtnSubscription.gameObject.SetActive(!isPremium);
    }

    private void HandleOn_ButtonChangeBGClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        // Changing the background is premium-only; other players get the subscription offer
        // instead.
        if (UIPremiumPopup.SharedInstance.IsPremiumUser)
        {
            UIChangeBackgroundManager.SharedInstance.Show();
        }
        else
        {
            UIPremiumPopup.SharedInstance.Show("SETTING_CHANGE_BG");
        }
    }

    private void HandleOn_ButtonFeedbackClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        UIFeedbackManager.SharedInstance.Show();
    }

    private void HandleOn_ButtonRestoreIAPClick()
    {
        // No click sound here because the popup's restore handler plays it.
        UIPremiumPopup.SharedInstance.HandleOn_ButtonRestoreClick();
    }

    private void HandleOn_ButtonRateUsClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        UIRatePopup.SharedInstance.Show();
    }

    private void HandleOn_ButtonSubscriptionClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        if (UIPremiumPopup.SharedInstance.IsPremiumUser == false)
        {
            UIPremiumPopup.SharedInstance.Show("SETTING_BUTTON_SUBSCRIPTION");
        }
    }

    private void HandleOn_ToggleSoundClick(bool isOn)
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        SoundManager.SharedInstance.IsMute = !isOn;
    }

    /// <summary>
    /// Only plays the click sound; the toggle value is not used.
    /// </summary>
    private void HandleOn_ToggleNotificationClick(bool isOn)
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
    }
}
