/*
 * Shows one shop entry with its price and amount, and forwards buy clicks with its Id to whatever
 * handler was set in OnBtnBuyClick. It switches between a buy button and a not-available button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ElvoZa;

public class UIShopItem : MonoBehaviour
{
    public Action<UIShopItem, string> OnBtnBuyClick;

    public Text TxtPrice;
    public Text TxtGem;
    public Button BtnBuy;
    public Button BtnBuyNotAvailable;
    public ItemType Type;
    public Transform RunMoneyStarPos;

    public string Id;

    private LayoutElement layoutElement;

    private void Awake()
    {
        layoutElement = GetComponent<LayoutElement>();
        BtnBuy.onClick.AddListener(() =>
        {
            SoundManager.SharedInstance.PlaySound("button", false, 1f);
            if (OnBtnBuyClick != null)
                OnBtnBuyClick(this, Id);
        });
        // Rechecks the button state whenever the ad manager reports a rewarded video. OnDestroy
        // removes this handler so the manager keeps no reference to a destroyed item.
        AdManager.SharedInstance.OnRewardedVideoAvailable += SetStateButton;
    }

    private void OnDestroy()
    {
        AdManager.SharedInstance.OnRewardedVideoAvailable -= SetStateButton;
    }

    public void Init(string price, int productValue)
    {
        // A null or empty price leaves the existing text in place.
        if (TxtPrice != null && !String.IsNullOrEmpty(price))
        {
            this.TxtPrice.text = price;
        }

        if (TxtGem != null)
        {
            this.TxtGem.text = productValue.ToString();
        }
        SetStateButton();       
    }

    private void SetStateButton()
    {
        // Free items show the buy button only while AdManager reports a rewarded video ready, with
        // the not-available button in its place otherwise. Paid items always show the buy button.
        // Either button may be left unassigned.
        if (this.Type == ItemType.Free)
        {
            if (this.BtnBuy != null)
            {
                this.BtnBuy.gameObject.SetActive(AdManager.SharedInstance.IsRewardedAvailable);
            }

            if (this.BtnBuyNotAvailable != null)
            {
                this.BtnBuyNotAvailable.gameObject.SetActive(!AdManager.SharedInstance.IsRewardedAvailable);
            }            
        }
        else
        {
            if (this.BtnBuy != null)
            {
                this.BtnBuy.gameObject.SetActive(true);
            }
            if (this.BtnBuyNotAvailable != null)
            {
                this.BtnBuyNotAvailable.gameObject.SetActive(false);
            }
        }
    }

    public enum ItemType
    {
        Free = 0,
        Buy = 1
    }
}
