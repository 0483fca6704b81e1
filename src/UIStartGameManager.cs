/*
 * Wires the start screen. Play slides the screen out and opens the most recently played
 * collection; Online shows a "coming soon" popup.
 */
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

public class UIStartGameManager : MonoBehaviour {
    public static UIStartGameManager SharedInstance;

    public UIScreenTransitioning Transitioner;

    public Button BtnPlay;
    public Button BtnOnline;

    private void Awake()
    {
        SharedInstance = this;

        BtnPlay.onClick.AddListener(() => {
            HandleOn_ButtonPlayClick();
        });

        BtnOnline.onClick.AddListener(() =>
        {
            HandleOn_ButtonOnlineClick();
        });
    }

    private void HandleOn_ButtonPlayClick()
    {
        SoundManager.SharedInstance.PlaySound("button");

        Transitioner.MoveOutToLeft(0.3f);

        // The collection id comes from GameDataManager's record of the last one played.
        UICollectionManager.SharedInstance.PlayCollection(GameDataManager.SharedInstance.RecentPlayCollectionId);
    }

    private void HandleOn_ButtonOnlineClick()
    {
        SoundManager.SharedInstance.PlaySound("button");

        UIPopupManager.SharedInstance.Show("ONLINE mode is coming soon!", true, null);
    }
}
