using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Scales a popup in from zero when shown and back to zero when hidden.
/// </summary>
public class UIPopupAnimation : MonoBehaviour
{
    private const float ANIM_TIME = 0.3f;

    private Vector3 scale;
    private bool hasScale;
    private Tween tween;

    public void ShowAnimation(Action onFinish = null)
    {
        KeepScale();
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        tween = transform.DOScale(scale, ANIM_TIME).SetEase(Ease.OutBack).OnComplete(() =>
        {
            if (onFinish != null)
                onFinish();
        });
    }

    public void HideAnimation(bool isInstant, Action onFinish = null)
    {
        KeepScale();
        if (isInstant)
        {
            Hidden(onFinish);
            return;
        }
        tween = transform.DOScale(Vector3.zero, ANIM_TIME).SetEase(Ease.InBack).OnComplete(() =>
        {
            Hidden(onFinish);
        });
    }

    // The designed scale is taken on first use. A running tween is finished first, so its onFinish is
    // never lost.
    private void KeepScale()
    {
        var running = tween;
        tween = null;
        if (running != null)
            running.Kill(true);
        if (!hasScale)
        {
            scale = transform.localScale;
            hasScale = true;
        }
    }

    private void Hidden(Action onFinish)
    {
        gameObject.SetActive(false);
        transform.localScale = scale;
        if (onFinish != null)
            onFinish();
    }
}
