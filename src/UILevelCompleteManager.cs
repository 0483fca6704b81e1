using System.Collections.Generic;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Result screen of a level: its image at the earned grayscale, the stars and the percent, with
/// Next (only when a star was earned) and Retry.
/// </summary>
public class UILevelCompleteManager : MonoBehaviour
{
    public static UILevelCompleteManager SharedInstance;

    public GameObject Content;
    public Image ImgLevel;
    public List<GameObject> Stars = new List<GameObject>();
    public Text TxtPercent;
    public Button BtnNext;
    public Button BtnRetry;
    public Transform RunMoneyStartPos;

    private Material levelMaterial;

    private void Awake()
    {
        SharedInstance = this;
        BtnNext.onClick.AddListener(() =>
        {
            HandleOn_ButtonNextClick();
        });
        BtnRetry.onClick.AddListener(() =>
        {
            HandleOn_ButtonRetryClick();
        });
        Content.SetActive(false);
    }

    public void Show(int collectionId, int levelId, Sprite sprite, float grayscale, int stars, float percent)
    {
        Content.SetActive(true);
        ImgLevel.sprite = sprite;
        // The image gets a material of its own, so its grayscale doesn't change the shared one.
        if (levelMaterial == null)
        {
            levelMaterial = new Material(ImgLevel.material);
            ImgLevel.material = levelMaterial;
        }
        levelMaterial.SetFloat("_GrayscaleAmount", grayscale);
        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].SetActive(i < stars);
        }
        TxtPercent.text = string.Format("{0:F1}%", percent);
        BtnNext.gameObject.SetActive(stars > 0);
        BtnRetry.gameObject.SetActive(true);

        // Clearing the last level with stars clears the collection once and pays for it.
        var data = GameDataManager.SharedInstance;
        if (levelId == data.CollectionData[collectionId].Levels.Count - 1 && stars > 0 && !data.IsClearCollection(collectionId))
        {
            data.ClearCollection(collectionId);
            UIInGameManager.SharedInstance.PlayAddMoneyAnimation(GameSettings.SharedInstance.MoneyWhenClearCollection, 0.5f,
                RunMoneyStartPos.position, UIInGameManager.SharedInstance.RunMoneyEndPos.position, 15);
        }
    }

    private void Hide()
    {
        Content.SetActive(false);
    }

    private void HandleOn_ButtonNextClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Hide();
        UILevelManager.SharedInstance.PlayNextLevel();
    }

    private void HandleOn_ButtonRetryClick()
    {
        SoundManager.SharedInstance.PlaySound("button", false, 1f);
        Hide();
        GameManager.SharedInstance.Retry();
    }
}
