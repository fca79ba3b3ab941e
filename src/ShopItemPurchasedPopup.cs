/*
 * Popup confirming a purchase: it fills an item panel for the given item and time, then shows
 * itself. The continue button shares the back path, which hides the popup, invokes the optional
 * callback and clears it, so a callback fires once at most.
 */
using System;
using UnityEngine;

public class ShopItemPurchasedPopup : Popup
{
    [SerializeField]
    private ShopItemInfo    m_ShopItemInfo = null;
    [SerializeField]
    private GameObject      m_ContinueButton = null;

    private Action          m_OK = null;

    protected override GameObject BackButton { get { return m_ContinueButton; } }

    protected override void Awake()
    {
        base.Awake();

        UIEventListener.Get(m_ContinueButton).onClick += OnContinueClicked;
    }

    public void Activate(GameData.ShopItem a_ShopItem, DateTime a_DateTime)
    {
        Activate(a_ShopItem, a_DateTime, null);
    }

    public void Activate(GameData.ShopItem a_ShopItem, DateTime a_DateTime, Action a_OK)
    {
        m_ShopItemInfo.SetItem(a_ShopItem, a_DateTime);
        m_OK = a_OK;

        Activate();
    }

    private void OnContinueClicked(GameObject a_Button)
    {
        OnBackPressed();
    }

    protected override void OnBackPressed()
    {
        Deactivate();
        Utils.SafeCall(m_OK);
        // Cleared so that a later back press cannot call the same callback again.
        m_OK = null;
    }
}
