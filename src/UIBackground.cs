/*
 * Pans the background image sideways in an endless back-and-forth loop and swaps its sprite
 * through a static instance. ChangeBackground stops the running pan, snaps the image back to x = 0
 * and starts a new pan; Start measures the width once and restarts the pan with it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIBackground : MonoBehaviour
{
    public static UIBackground SharedInstance;
    public Image ImgBG;
    public AspectRatioFitter ImgAspectRatio;
    public RectTransform ImgRectTransform;
    public float MoveSpeed;

    Tween moveTween;
    float screenWidth;

    void Awake()
    {
        SharedInstance = this;
    }

    void Start()
    {
        // The extra 10 units shorten the pan, e.g. image width 1500 and rect width 1080 give
        // screenWidth 1090 and a target x of -410.
        screenWidth = GetComponent<RectTransform>().rect.width + 10f;
        // A background changed before this Start already pans with no screen width; that pan stops here.
        if (moveTween != null)
        {
            // Rewind puts the image back at the tween's start before the tween is killed.
            moveTween.Rewind();
            moveTween.Kill();
        }
        MoveBG();
    }

    public void ChangeBackground(Sprite sprite)
    {
        ImgBG.sprite = sprite;
        // Example: a 2048 by 1024 sprite gives an aspect ratio of 2.
        ImgAspectRatio.aspectRatio = sprite.rect.width / sprite.rect.height;

        if (moveTween != null)
        {
            moveTween.Rewind();
            moveTween.Kill();
            moveTween = null;
        }

        // A zero-duration tween snaps the image to x = 0 so the new pan starts from there.
        ImgRectTransform.DOAnchorPosX(0, 0);
        MoveBG();
    }

    void MoveBG()
    {
        // MoveSpeed is the duration of one pass, not a speed; -1 loops forever and Yoyo plays each
        // pass back the other way.
        moveTween = ImgRectTransform.DOAnchorPosX(-(ImgRectTransform.rect.width - screenWidth), MoveSpeed)
        		.SetLoops(-1, LoopType.Yoyo);
    }
}
