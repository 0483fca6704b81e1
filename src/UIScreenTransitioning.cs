/*
 * Slides a panel sideways by one panel width: in from off-screen to x 0, or out to off-screen,
 * after which it is deactivated. A side of -1 means left and 1 means right, and only one tween
 * runs at a time.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Slides a screen in from a side to its place, or out to a side and then deactivates it.
/// </summary>
public class UIScreenTransitioning : MonoBehaviour
{
    public RectTransform MovingRectTransform;

    private Tween tween;

    public void MoveInFromLeft(float duration)
    {
        MoveIn(-1f, duration);
    }

    public void MoveInFromRight(float duration)
    {
        MoveIn(1f, duration);
    }

    public void MoveOutToLeft(float duration)
    {
        MoveOut(-1f, duration);
    }

    public void MoveOutToRight(float duration)
    {
        MoveOut(1f, duration);
    }

    private void MoveIn(float side, float duration)
    {
        // The kill does not complete the old tween, so a running move-out's OnComplete never fires
        // to hide the panel that is now moving in.
        KillTween();
        MovingRectTransform.gameObject.SetActive(true);
        // The panel starts one width off-screen and keeps its y. For example, a width of 1080
        // coming from the left starts at x -1080 and is tweened to 0.
        MovingRectTransform.anchoredPosition = new Vector2(side * MovingRectTransform.rect.width, MovingRectTransform.anchoredPosition.y);
        tween = MovingRectTransform.DOAnchorPosX(0f, duration);
    }

    private void MoveOut(float side, float duration)
    {
        KillTween();
        tween = MovingRectTransform.DOAnchorPosX(side * MovingRectTransform.rect.width, duration).OnComplete(() =>
        {
            MovingRectTransform.gameObject.SetActive(false);
        });
    }

    private void KillTween()
    {
        if (tween != null)
            tween.Kill();
        tween = null;
    }
}
