using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A coin that flies to the wallet, then goes back to the pool by deactivating itself.
/// </summary>
public class UIGemAnim : MonoBehaviour
{
    public void StartAnimation(Vector3 endPos, float duration, Action onFinish)
    {
        transform.DOMove(endPos, duration).OnComplete(() =>
        {
            gameObject.SetActive(false);
            if (onFinish != null)
                onFinish();
        });
    }
}
