/*
 * Collects free-text feedback and posts it to the server. Awake publishes this instance in
 * SharedInstance, wires the two buttons and hides the panel. Show clears the field before opening
 * the panel. Send hands non-blank text to HttpRequestManager's SendFeedback coroutine, which runs
 * on this behaviour, and its callback reports the outcome through UIPopupManager.
 */
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Feedback form: Send posts the typed text to the game server and tells the answer in a popup.
/// </summary>
public class UIFeedbackManager : MonoBehaviour
{
    public static UIFeedbackManager SharedInstance;

    public GameObject Content;
    public InputField InputContent;
    public Button BtnSend;
    public Button BtnClose;

    private void Awake()
    {
        SharedInstance = this;
        BtnSend.onClick.AddListener(() =>
        {
            HandleOn_ButtonSendClick();
        });
        BtnClose.onClick.AddListener(() =>
        {
            HandleOn_ButtonCloseClick();
        });
        Content.SetActive(false);
    }

    public void Show()
    {
        InputContent.text = string.Empty;
        Content.SetActive(true);
    }

    private void HandleOn_ButtonSendClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        string text = InputContent.text;
        // Blank or whitespace-only text is dropped without any message, and the click sound has
        // already played by this point.
        if (string.IsNullOrWhiteSpace(text))
            return;
        StartCoroutine(HttpRequestManager.SharedInstance.SendFeedback(text, (isSuccess, error) =>
        {
            if (isSuccess)
            {
                Content.SetActive(false);
                UIPopupManager.SharedInstance.Show("Thank you for your feedback!", true, null);
            }
            else
            {
                // On failure the panel stays open with the typed text still in it, so the player
                // can send it again.
                UIPopupManager.SharedInstance.Show("Sending feedback failed: " + error, true, null);
            }
        }));
    }

    private void HandleOn_ButtonCloseClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Content.SetActive(false);
    }
}
