/*
 * Switches bottom-bar tabs. Each TabPair ties a tab type to its toggle and its content objects.
 * When a toggle in TglGroup turns on, that tab's content is shown, every other tab's content is
 * hidden, and OnChangeTab is raised. Show and Hide toggle the bar and move the ad banner the
 * opposite way.
 */
using DG.Tweening;
using ElvoZa;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIBottomBar : MonoBehaviour
{
    [System.Serializable]
    public class TabPair
    {
        public TabType TabType;
        public List<GameObject> TabContent;
        public Toggle TabToggle;
    }

    public enum TabType
    {
        Library, Collection, Setting
    }

    /// <summary>
    /// Receives the new tab from both the CurrentTab setter and the toggle handler.
    /// </summary>
    public System.Action<TabType> OnChangeTab;    

    public static UIBottomBar SharedInstance;
    public List<TabPair> Tabs;
    public ToggleGroup TglGroup;

    private TabType currentTab;

    public TabType CurrentTab
    {
        get
        {
            return currentTab;
        }
        // The setter raises OnChangeTab even when the value is unchanged, and it does not switch
        // any toggles or content.
        set
        {
            currentTab = value;
            OnChangeTab(currentTab);
        }
    }

    private void Awake()
    {
        SharedInstance = this;

        for (int i = 0; i < Tabs.Count; i++)
        {
            // Every toggle shares one handler, which finds the chosen tab from the group.
            Tabs[i].TabToggle.onValueChanged.AddListener(HandleOnToggleChange);
        }

        // Set on the field directly so Awake does not raise OnChangeTab.
        currentTab = TabType.Library;
    }

    private void HandleOnToggleChange(bool isOn)
    {
        // A tab change also fires for the toggle turning off. Only the call for the toggle turning
        // on acts, so the sound and the content switch happen once.
        if (!isOn)
            return;

        // With no active toggle, this is null, nothing matches, and all content is hidden.
        var activeToggled = TglGroup.ActiveToggles().FirstOrDefault();
        SoundManager.SharedInstance.PlaySound("button");
        for (int i = 0; i < Tabs.Count; i++)
        {
            if (Tabs[i].TabToggle != activeToggled)
            {
                for (int j = 0; j < Tabs[i].TabContent.Count; j++)
                {
                    Tabs[i].TabContent[j].SetActive(false);
                }
            }
            else
            {
                for (int j = 0; j < Tabs[i].TabContent.Count; j++)
                {
                    Tabs[i].TabContent[j].SetActive(true);
                }

                if (OnChangeTab != null)
                    OnChangeTab(Tabs[i].TabType);
            }
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        AdManager.SharedInstance.HideBanner();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // The banner returns one second after the bar hides.
        DOVirtual.DelayedCall(1f, delegate
        {
            AdManager.SharedInstance.ShowBannerWhenAvailable();
            AnalyticsManager.SharedInstance.TrackShowAd("BANNER", "PLAY_GAME");
        }); 
    }
}
