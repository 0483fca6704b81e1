/*
 * Offers the store page for rating and remembers, per app version, whether the player took it.
 * Rate opens GameSettings.AndroidAppLink and stores Application.version in PlayerPrefs.
 * IsRateForThisVersion compares that stored value with the running version. Show does not check
 * it, so callers decide whether to offer the popup.
 */
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the player to rate the game; once rated, it isn't offered again for this app version.
/// </summary>
public class UIRatePopup : Singleton<UIRatePopup>
{
    private const string RATE_VERSION = "GAME_RATE_VERSION";

    public GameObject Content;
    public Button BtnRate;
    public Button BtnLater;

    public bool IsRateForThisVersion
    {
        // The default is empty when the player has never rated. A player who rated on 1.2 and then
        // updated to 1.3 gets false again.
        get { return PlayerPrefs.GetString(RATE_VERSION, "") == Application.version; }
    }

    private void Awake()
    {
        BtnRate.onClick.AddListener(() =>
        {
            HandleOn_ButtonRateClick();
        });
        BtnLater.onClick.AddListener(() =>
        {
            HandleOn_ButtonLaterClick();
        });
        Content.SetActive(false);
    }

    public void Show()
    {
        Content.SetActive(true);
    }

    private void HandleOn_ButtonRateClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Application.OpenURL(GameSettings.AndroidAppLink);
        PlayerPrefs.SetString(RATE_VERSION, Application.version);
        Content.SetActive(false);
    }

    private void HandleOn_ButtonLaterClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Content.SetActive(false);
    }
}
