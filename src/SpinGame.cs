/*
 * Runs a once-a-day prize wheel. Show pauses the game, builds the prize list from settings
 * (multiplied for premium users), fades in the mask, scales the wheel in and spins it to a random
 * slot. When the spin ends, the prize and claim buttons appear. Claiming directly, or after a
 * rewarded video that doubles the prize, plays a money animation and then Hide resumes the game.
 * The date of the last spin is kept in PlayerPrefs and decides whether a spin is available.
 */
using System;
using DG.Tweening;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class SpinGame : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key holding the short date string of the last spin.
    /// </summary>
    private const string SPIN_DAY_NOW = "SPIN_DAY_NOW";

    private const int ROUND_DEGREE = 360;
    /// <summary>
    /// Each prize slot spans 60 degrees of the wheel.
    /// </summary>
    private const int ITEM_DEGREE = 60;
    /// <summary>
    /// Seconds the spin tween lasts.
    /// </summary>
    private const int ROTATE_TIME = 5;

    public static SpinGame SharedInstance;

    public CanvasGroup Mask;
    public RectTransform Content;
    public Transform RunMoneyEndPos;
    public Transform RunMoneyStartPos;
    public Text TxtWinValue;
    public Button BtnGetReward;
    public Button BtnDoubleReward;
    public Button BtnDoubleRewardNotAvailable;

    public RectTransform Wheel;
    public GameObject Particle;

    public Text[] WinItems;

    /// <summary>
    /// Per-Show copy of the prize list; winValue is set when the spin ends and read by both claim
    /// handlers.
    /// </summary>
    private int[] winValues;
    private int winValue;

    private void Awake()
    {
        SharedInstance = this;

        BtnGetReward.onClick.AddListener(() =>
        {
            HandleOnButton_GetRewardClicked();
        });

        BtnDoubleReward.onClick.AddListener(() =>
        {
            HandleOnButton_DoubleRewardClicked();
        });

        // The fallback button pays the base reward, just like BtnGetReward.
        BtnDoubleRewardNotAvailable.onClick.AddListener(() =>
        {
            HandleOnButton_GetRewardClicked();
        });

        // Starts hidden and transparent so the fade in Show begins from zero.
        Mask.alpha = 0f;
        Mask.gameObject.SetActive(false);
        Content.gameObject.SetActive(false);
        Particle.SetActive(false);
    }

    public bool CheckSpinnerAvailable()
    {
        // A missing key yields an empty string, which never equals a date, so a player who has
        // never spun gets true.
        if (PlayerPrefs.GetString(SPIN_DAY_NOW, string.Empty) != DateTime.Now.ToShortDateString())
        {
            return true;
        }
        return false;
    }

    private void StartSpining(int itemIndex)
    {
        // Integer Range excludes its max, so the wheel makes 10 to 29 turns and the offset runs
        // from -25 to 24. The offset stays under 30, half a slot.
        var randomRound = UnityEngine.Random.Range(10, 30);
        var offsetDeg = UnityEngine.Random.Range(-25, 25);
        // Example: itemIndex 2, 10 turns, offset 0 gives 3600 - 120 = 3480 degrees.
        var endDeg = randomRound * ROUND_DEGREE  - itemIndex * ITEM_DEGREE + offsetDeg;

        // The angle is negated so the wheel turns clockwise, through every whole turn. OutQuad slows
        // it down near the final slot.
        Wheel.DORotate(new Vector3(0,0, - endDeg), ROTATE_TIME, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            winValue = winValues[itemIndex];
            TxtWinValue.gameObject.SetActive(true);

            SetWinValue(winValue);

            Particle.SetActive(true);

            // With a rewarded ad ready, both claim buttons show; otherwise only the fallback
            // shows.
            BtnGetReward.gameObject.SetActive(AdManager.SharedInstance.IsRewardedAvailable);
            BtnDoubleReward.gameObject.SetActive(AdManager.SharedInstance.IsRewardedAvailable);
            BtnDoubleRewardNotAvailable.gameObject.SetActive(!AdManager.SharedInstance.IsRewardedAvailable);
        });

        // The day's spin is recorded as soon as the wheel starts, before any reward is claimed.
        PlayerPrefs.SetString(SPIN_DAY_NOW, DateTime.Now.ToShortDateString());
        PlayerPrefs.Save();
    }

    private void SetWinValue(int value)
    {
        // The localized format string takes the amount as its {0} argument.
        TxtWinValue.text = string.Format(LocalizationManager.SharedInstance.GetLanguageWithKey("TXT_SPIN_GAME_YOU_WIN"), value);
    }

    public void Show()
    {
        GameManager.SharedInstance.Pause(true);

        // A clone, so the premium multiplication never changes the shared settings array.
        winValues = (int[])GameSettings.SharedInstance.Settings.SpinWins.Clone();

        if (UIPremiumPopup.SharedInstance.IsPremiumUser)
        {
            for (int i = 0; i < winValues.Length; i++)
            {
                winValues[i] *= GameSettings.SharedInstance.MultiplyFactorForPremium;
            }
        }

        //setup win items
        for (int i = 0; i < WinItems.Length; i++)
        {
            // winValues must be at least as long as WinItems, or this indexing throws.
            WinItems[i].text = winValues[i].ToString();
        }

        BtnGetReward.gameObject.SetActive(false);
        BtnDoubleReward.gameObject.SetActive(false);
        BtnDoubleRewardNotAvailable.gameObject.SetActive(false);
        TxtWinValue.gameObject.SetActive(false);
        Content.gameObject.SetActive(false);
        Particle.SetActive(false);

        // The designed scale is saved before zeroing so the pop-in tween returns to it.
        var wheelScale = Wheel.localScale;
        Wheel.localScale = Vector3.zero;

        Mask.gameObject.SetActive(true);
        Mask.DOFade(1f, 0.25f).OnComplete(delegate
        {
            Content.gameObject.SetActive(true);
            Wheel.DOScale(wheelScale, 0.4f).SetEase(Ease.OutBack);

            DOVirtual.DelayedCall(0.5f, delegate
            {
                // The index is drawn over all of winValues, not over WinItems.
                int randomIndex = UnityEngine.Random.Range(0, winValues.Length);
                Debug.Log("Random index " + randomIndex);
                StartSpining(randomIndex);
            });
        });
    }

    private void Hide()
    {
        GameManager.SharedInstance.Pause(false);

        BtnGetReward.gameObject.SetActive(false);
        BtnDoubleReward.gameObject.SetActive(false);
        BtnDoubleRewardNotAvailable.gameObject.SetActive(false);
        TxtWinValue.gameObject.SetActive(false);

        Mask.DOFade(0f, 0.25f);
        // The scale is saved before shrinking and restored once hidden, so the next Show reads the
        // full scale and not zero.
        var wheelScale = Wheel.localScale;
        Wheel.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack).OnComplete(delegate
        {
            Wheel.localScale = wheelScale;
            Content.gameObject.SetActive(false);
            Mask.gameObject.SetActive(false);
        });

    }

    private void HandleOnButton_GetRewardClicked()
    {
        SoundManager.SharedInstance.PlaySound("button");
        BtnGetReward.gameObject.SetActive(false);
        BtnDoubleReward.gameObject.SetActive(false);
        BtnDoubleRewardNotAvailable.gameObject.SetActive(false);

        // winValue / 15 is integer division: 300 gives 20, and anything under 15 gives 0. Hide
        // runs 2 seconds after the animation finishes.
        UIInGameManager.SharedInstance.PlayAddMoneyAnimation(winValue, 0.15f, RunMoneyStartPos.position, RunMoneyEndPos.position, winValue / 15, delegate
        {
            DOVirtual.DelayedCall(2f, delegate {
                Hide();
            });
        });
    }

    private void HandleOnButton_DoubleRewardClicked()
    {
        SoundManager.SharedInstance.PlaySound("button");

        // The callback is set before the video starts so it is in place when the result comes
        // back. A failed video pays the base value.
        AdManager.SharedInstance.OnShowRewardVideoFinished = (isSuccess) =>
        {
            BtnGetReward.gameObject.SetActive(false);
            BtnDoubleReward.gameObject.SetActive(false);
            BtnDoubleRewardNotAvailable.gameObject.SetActive(false);

            // Example: a success with winValue 100 pays 200.
            var value = isSuccess ? winValue * 2 : winValue;
            SetWinValue(value);

            UIInGameManager.SharedInstance.PlayAddMoneyAnimation(value, 0.15f, RunMoneyStartPos.position, RunMoneyEndPos.position, winValue / 15, delegate
            {
                DOVirtual.DelayedCall(2f, delegate {
                    Hide();
                });
            });
        };

        AdManager.SharedInstance.ShowRewardVideo();

        AnalyticsManager.SharedInstance.TrackShowAd("REWARD_VIDEO", "SPIN");
    }
}
