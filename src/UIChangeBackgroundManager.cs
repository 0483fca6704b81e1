/*
 * Runs a popup for browsing a fixed array of background sprites and choosing one. The chosen index
 * is saved in PlayerPrefs under one key. Start applies it to the shared UIBackground, and Show
 * reopens the preview on it. The next and previous buttons move a preview index with wraparound,
 * and select saves that index and applies it. The check mark shows whether the previewed index is
 * the saved one.
 */
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UIChangeBackgroundManager : MonoBehaviour
{
    private const string BACKGROUND_INDEX = "GAME_BACKGROUND_INDEX";

    public static UIChangeBackgroundManager SharedInstance;

    public UIPopupAnimation PopupAnimation;
    public Image ImgBG;
    public Button BtnNext;
    public Button BtnPrevious;
    public Button BtnSelectBG;
    public Button BtnClose;
    public GameObject CheckMark;
    public Sprite[] spritesBG;

    int bgIndex;

    void Awake()
    {
        SharedInstance = this;
        BtnNext.onClick.AddListener(() => {
            HandleOn_ButtonNextClick();
        });

        BtnPrevious.onClick.AddListener(() => {
            HandleOn_ButtonPreviousClick();
        });

        BtnSelectBG.onClick.AddListener(() => {
            HandleOn_ButtonSelectBGClick();
        });

        BtnClose.onClick.AddListener(() => {
            HandleOn_ButtonCloseClick();
        });
    }

    void Start()
    {
        // With nothing saved, index 0 is used.
        bgIndex = PlayerPrefs.GetInt(BACKGROUND_INDEX, 0);
        UIBackground.SharedInstance.ChangeBackground(spritesBG[bgIndex]);
    }

    public void Show()
    {
        PopupAnimation.ShowAnimation(null);
        // The preview is reset to the saved index on each opening, so a sprite that was browsed
        // but not selected is dropped.
        bgIndex = PlayerPrefs.GetInt(BACKGROUND_INDEX, 0);
        SetSprite(ImgBG, bgIndex);
        CheckMark.SetActive(true);

    }

    void HandleOn_ButtonNextClick()
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);

        // Wraps forward, e.g. with 5 sprites index 4 becomes 0.
        if (bgIndex + 1 >= spritesBG.Length)
        {
            bgIndex = 0;
        }
        else
        {
            bgIndex++;
        }

        SetSprite(ImgBG, bgIndex);
        // GetInt with no default returns 0 when nothing is saved, so index 0 then counts as
        // selected.
        CheckMark.SetActive(bgIndex == PlayerPrefs.GetInt(BACKGROUND_INDEX));
    }

    void HandleOn_ButtonPreviousClick()
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);

        // Wraps backward, e.g. with 5 sprites index 0 becomes 4.
        if (bgIndex - 1 < 0)
        {
            bgIndex = spritesBG.Length - 1;
        }
        else
        {
            bgIndex--;
        }

        SetSprite(ImgBG, bgIndex);
        CheckMark.SetActive(bgIndex == PlayerPrefs.GetInt(BACKGROUND_INDEX));
    }

    void HandleOn_ButtonSelectBGClick()
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);

        CheckMark.SetActive(true);
        // The index is saved before the background changes, so the next Start or Show restores
        // this choice.
        PlayerPrefs.SetInt(BACKGROUND_INDEX, bgIndex);
        UIBackground.SharedInstance.ChangeBackground(spritesBG[bgIndex]);
    }

    void HandleOn_ButtonCloseClick()
    {
        Singleton<SoundManager>.SharedInstance.PlaySound("button", false, 1f);

        PopupAnimation.HideAnimation(false, null);
    }

    void SetSprite(Image img, int index) 
    {
        img.sprite = spritesBG[index];
        // Keeps the preview's fitter in step with the sprite's own width-to-height ratio.
        img.GetComponent<AspectRatioFitter>().aspectRatio = spritesBG[index].rect.width / spritesBG[index].rect.height;
    }
}
