/*
 * Sizes each feature page to a reference width and cycles the snap scroll through the pages every
 * two seconds while active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElvoZa;
using UnityEngine.UI;

public class UISubscriptionFeatureSlide : MonoBehaviour
{
    public UISnapScrollRect SnapScrollRect;
    public GridLayoutGroup GridGroup;
    public RectTransform ReferenceRTransform;
    public int Pages;

    private void Start()
    {
        SnapScrollRect.Init(Pages, 0.5f);
        GridGroup.cellSize = new Vector2(ReferenceRTransform.rect.width, GridGroup.cellSize.y);
    }

    private void OnEnable()
    {
        SnapScrollRect.ScrollToPage(0);
        StopCoroutine("AutoScroll");
        StartCoroutine("AutoScroll");
    }

    /// <summary>
    /// The index wraps to 0 after the last page, so the loop runs until disabling the object stops
    /// the coroutine; OnEnable then restarts it from page 0. With Pages at 0 or less it ends at
    /// once.
    /// </summary>
    private IEnumerator AutoScroll()
    {
        int index = 0;
        while(index < Pages)
        {
            SnapScrollRect.ScrollToPage(index);
            yield return new WaitForSeconds(2f);
            if (index + 1 >= Pages)
                index = 0;
            else
                index++;
        }
    }
}
