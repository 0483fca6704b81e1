/*
 * Copies the shared background's sprite into its own image on start and on every enable, ignoring
 * any exception the lookup throws.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIBackgroundFollow : MonoBehaviour
{
    public Image ImgBG;

    void Start()
    {
        SetBackground();
    }

    void OnEnable()
    {
        SetBackground();
    }

    void SetBackground()
    {
        try {
            ImgBG.sprite = UIBackground.SharedInstance.ImgBG.sprite;
        } catch (Exception) {
        }
    }
}
