using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Horizontal scroll view of equal pages, each as wide as the view itself.
/// </summary>
public class UISnapScrollRect : ScrollRect
{
    private int pages;
    private float duration;
    private Tween tween;

    public void Init(int pages, float duration)
    {
        this.pages = pages;
        this.duration = duration;
    }

    public void ScrollToPage(int index)
    {
        if (pages > 0)
            index = Math.Max(0, Math.Min(index, pages - 1));
        if (tween != null)
            tween.Kill();
        float pageWidth = GetComponent<RectTransform>().rect.width;
        tween = content.DOAnchorPosX(-index * pageWidth, duration);
    }
}
