/*
 * Confirmation popup that shows one shop item and lets the player buy it or cancel. Activate shows
 * the popup, enables Buy only if the player can afford the item at the given time, fills the info
 * panel and stores the buy callback. Either button ends in Deactivate, which drops the stored
 * callbacks.
 */
using System;
using UnityEngine;

public class ShopInfoPopup : Popup
{
    [SerializeField]
    private ShopItemInfo    m_ItemInfo = null;
    [SerializeField]
    private GameObject      m_BuyButton = null;
    [SerializeField]
    private GameObject      m_CancelButton = null;

    protected override GameObject BackButton
    { 
        get { return m_CancelButton; } 
    }

    private System.Action   m_OnBuy = null;
    private System.Action   m_OnCancel = null;

    protected override void Awake()
    {
        UIEventListener.Get(m_BuyButton).onClick += OnOkClicked;
        UIEventListener.Get(m_CancelButton).onClick += OnCancelClicked;

        base.Awake();
    }

    public void Activate(DateTime a_DateTime, GameData.ShopItem a_Item, Action a_OnBuy)
    {
        Show();
        UpdateBuyButton(a_DateTime, a_Item);
        m_ItemInfo.SetItem(a_Item, a_DateTime);
        m_OnBuy = a_OnBuy;
    }

    public override void Deactivate()
    {
        base.Deactivate();

        m_OnBuy = null;
        m_OnCancel = null;
    }

    private void OnOkClicked(GameObject a_Button)
    {
        // Buy the item
        if (m_OnBuy != null)
        {
            // The callback runs before Deactivate, while the popup is still active.
            m_OnBuy();
        }

        Deactivate();
    }

    private void OnCancelClicked(GameObject a_Button)
    {
        // Cancel shares the back-button path, so both end the same way.
        OnBackPressed();
    }

    protected override void OnBackPressed()
    {
        if (m_OnCancel != null)
        {
            m_OnCancel();
        }

        Deactivate();
    }

    private void UpdateBuyButton(DateTime a_DateTime, GameData.ShopItem a_Item)
    {
        // Affordability is checked at the time passed to Activate, so time-dependent prices apply.
        UICommon.SetButtonEnabled(m_BuyButton, Player.Get().IsItemAffordable(a_DateTime, GameData.ShopItem.ECURRENCYTYPE.None, a_Item));
    }
}
