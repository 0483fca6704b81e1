using System;
using ElvoZa;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A language choice in the settings: raises OnToggleOn with its code when its toggle turns on.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class LocalizationToggle : MonoBehaviour
{
    public LanguageCode Code;
    public Action<LanguageCode> OnToggleOn;

    private Toggle toggle;

    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn && OnToggleOn != null)
            {
                OnToggleOn(Code);
            }
        });
    }

    void Start()
    {
        if (Code == LocalizationManager.SharedInstance.CurrentLanguage)
        {
            toggle.isOn = true;
        }
    }
}
