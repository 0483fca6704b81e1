/*
 * Plays SpritesAnim on ImgAnim through an endless looping delayed call, one sprite per step. The
 * animation pauses while the object is disabled and stops for good on destroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIFrameByFrameAnim : MonoBehaviour
{
    public Image ImgAnim;
    public float AnimTime;
    public Sprite[] SpritesAnim;

    private Tween tween;

    private void Start()
    {
        StartAnim(true);
    }

    private void OnDisable()
    {
        // Start runs after the first OnEnable, so the tween is null then; after that, disable and
        // enable toggle the pause in pairs.
        if (tween != null)
            tween.TogglePause();
    }

    private void OnEnable()
    {
        if (tween != null)
            tween.TogglePause();
    }

    private void OnDestroy()
    {
        StartAnim(false);
    }

    private void StartAnim(bool isStart)
    {
        if (isStart)
        {
            // Example: AnimTime 1 with 10 sprites gives 0.1 seconds per frame.
            var oneFrameTime = AnimTime / SpritesAnim.Length;
            // The closure captures frameIndex, so it carries over between loops and wraps to 0
            // after the last sprite.
            int frameIndex = 0;

            tween = DOVirtual.DelayedCall(oneFrameTime, delegate
            {
                ImgAnim.sprite = SpritesAnim[frameIndex];
                frameIndex++;
                if (frameIndex >= SpritesAnim.Length)
                {
                    frameIndex = 0;
                }
            }).SetLoops(-1);
        }
        else
        {
            if (tween != null)
            {
                // Killing the tween stops the looped call from touching a destroyed image.
                tween.Kill();
                tween = null;
            }
        }
    }
}
