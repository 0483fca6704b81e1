/*
 * Runs two in-game tutorial steps. Step 1 locks the in-game buttons and waits for one touch-hold
 * and one release, handing each to a GameManager coroutine. Step 2, skipped if a hint was already
 * used, shows a prompt and waits for one hint-button click. IsPlayingTutorial is true while either
 * step is running.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialManager : MonoBehaviour {

    public static UITutorialManager SharedInstance;

    public Image Step1Hold;
    public Image Step1Release;
    public GameObject Step2;

    public bool IsPlayingTutorial;

    private bool isStep1HoldFinish;

    private void Awake(){
        SharedInstance = this;
    }

    public void PlayTutorialStep1(){
        IsPlayingTutorial = true;
        UIInGameManager.SharedInstance.SetButtonsInteraction(false);
        // The image shows first, so its fade is seen.
        Step1Hold.gameObject.SetActive(true);
        Step1Hold.DOFade(0.6f, 0.3f);
        Step1Release.gameObject.SetActive(false);
        // Both handlers stay attached until a release, which removes them, so step 1 runs once.
        ElvoZaTouch.On_TouchStart += PlayTutorialStep1_Hold;
        ElvoZaTouch.On_TouchUp += PlayTutorialStep1_Release;
    }

    private void PlayTutorialStep1_Hold(Gesture gesture = null){
        // Reset on each hold so that a release before the hold action finishes is detected.
        isStep1HoldFinish = false;
        StartCoroutine(GameManager.SharedInstance.ActionTutorialStep1_Hold(delegate {
            Step1Hold.gameObject.SetActive(false);
            Step1Release.gameObject.SetActive(true);
            DOVirtual.DelayedCall(0.2f, delegate{
                // This turns true only 0.2 seconds after the hold action completes; a release
                // before then passes true to the release action.
                isStep1HoldFinish = true;
            });
        }));
    }

    private void PlayTutorialStep1_Release(Gesture gesture = null)
    {
        Step1Release.gameObject.SetActive(false);
        StartCoroutine(GameManager.SharedInstance.ActionTutorialStep1_Release(!isStep1HoldFinish, delegate {
            Step1Release.gameObject.SetActive(false);
            UIInGameManager.SharedInstance.SetButtonsInteraction(true);
            // The levels button stays locked after the tutorial while the other buttons are
            // unlocked.
            UIInGameManager.SharedInstance.BtnLevels.interactable = false;
            IsPlayingTutorial = false;
        }));
        ElvoZaTouch.On_TouchStart -= PlayTutorialStep1_Hold;
        ElvoZaTouch.On_TouchUp -= PlayTutorialStep1_Release;
    }

    public void PlayTutorialStep2()
    {
        if (GameManager.SharedInstance.IsUsedHint())
        {
            return;
        }
        IsPlayingTutorial = true;
        DOVirtual.DelayedCall(0.5f, delegate
        {
            Step2.SetActive(true);
            // The listener is added only once the prompt shows and is removed on the first click.
            UIInGameManager.SharedInstance.BtnHint.onClick.AddListener(PlayTutorialStep2_BtnHintClick);
        });
    }

    private void PlayTutorialStep2_BtnHintClick()
    {
        GameManager.SharedInstance.ActionTutorialStep2_Hint(delegate {
            Step2.SetActive(false);
            IsPlayingTutorial = false;
        });
        UIInGameManager.SharedInstance.BtnHint.onClick.RemoveListener(PlayTutorialStep2_BtnHintClick);
    }
}
