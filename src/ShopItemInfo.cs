/*
 * Fills one shop entry's widgets (name, description, owned amount, price, currency icon, item icon
 * and discount badge) from a shop item at a given time, and can blank them again. Most widget
 * references are checked for null and skipped when unassigned. SetItem remembers the item, so
 * Refresh can redraw it at a new time and update time-dependent prices and discounts without
 * rebuilding the entry. ClearItem hides widgets through zero alpha, and SetItem restores alpha on
 * each widget it fills.
 */
using System;
using UnityEngine;

public sealed class ShopItemInfo : MonoBehaviour
{
    /// <summary>
    /// Placeholder in the item-name text that receives the amount for credit and coin packs.
    /// </summary>
    private const string m_ReplaceString = "Replace_Value";

    [SerializeField]
    private UILabel     m_ItemName = null;
    [SerializeField]
    private UILabel     m_Description = null;
    [SerializeField]
    private UILabel     m_Amount = null;
    [SerializeField]
    private GameObject  m_AmountGraphic = null;
    [SerializeField]
    private UILabel     m_Cost = null;
    [SerializeField]
    private UILabel     m_Currency = null;
    [SerializeField]
    private UISprite    m_Icon = null;
    [SerializeField]
    private UITexture   m_IconTexture = null;
    [SerializeField]
    private UISprite    m_CurrencyIcon = null;
    [SerializeField]
    private GameObject  m_DiscountNode = null;
    [SerializeField]
    private UILabel     m_DiscountLabel = null;
    [SerializeField]
    private GameObject  m_InfoButton = null;
    [SerializeField]
    private GameObject  m_BuyButton = null;

    [SerializeField]
    private string      m_CoinsIconSpriteName = "UI3d_iconHardCurrency";
    [SerializeField]
    private string      m_CreditsIconSpriteName = "UI3d_iconCurrency";

    /// <summary>
    /// Last item passed to SetItem; Refresh redraws it.
    /// </summary>
    private GameData.ShopItem m_TargetItem;

    public GameData.ShopItem Item { get { return m_TargetItem; } }

    public GameObject InfoButton
    {
        get { return m_InfoButton; }
    }

    public GameObject BuyButton
    {
        get { return m_BuyButton; }
    }

    public void Refresh(DateTime a_DateTime)
    {
        SetItem(m_TargetItem, a_DateTime);
    }

    public void SetItem(GameData.ShopItem a_Item, DateTime a_DateTime)
    {
        m_TargetItem = a_Item;

        if (m_Description != null)
        {
            m_Description.alpha = 1;
            m_Description.localize.ReplacekeyWithKey("Replace_ItemDescription", a_Item.m_LocalisedDescription);
        }
        if (m_ItemName != null)
        {
            m_ItemName.alpha = 1;
            m_ItemName.localize.key = a_Item.m_LocalisedLabel;

            // Only credit and coin packs put their amount into the name, with group separators, so
            // 25000 becomes 25,000 in en-US.
            if (a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.CREDITS || a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS)
            {            
                m_ItemName.localize.ReplacekeyWithString(m_ReplaceString, a_Item.m_Amount.ToString("N0"));
            }
        }

        UICommon.ShowUIElements(m_AmountGraphic, false);
        if (m_Amount != null)
        {
            // Hidden by default and shown only when an owned count is known for the content type.
            m_Amount.alpha = 0;
            if (a_Item.m_ItemContent != null)
            {
                // -1 means there is no owned count; only the Credits case sets one.
                int amountOwned = -1;

                switch(a_Item.m_ItemContent.ItemType)
                {
                    case ItemContent.EItemType.Credits:
                        amountOwned = Player.Get().Credits;
                        break;

                    default:
                        break;
                }

                if(amountOwned >= 0)
                {
                    m_Amount.alpha = 1;
                    UICommon.ShowUIElements(m_AmountGraphic, true);
                    m_Amount.localize.ReplacekeyWithString("Replace_AmountOwned", amountOwned.ToString());
                }
            }
        }

        bool isListedForFree = false;
        string discountText = null;
        string cost = null;
        string currencyIconSpriteName = null;
        string costLabelKey = null;
        // Coin packs take their own price string and are flagged as listed for free, which shows
        // the currency label instead of the cost label and hides the currency icon.
        if (a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS)
        {
            cost = a_Item.GetHardCurrencyCost();
            currencyIconSpriteName = null;
            costLabelKey = "Label_ItemPriceCoins";
            isListedForFree = true;
        }
        else
        {
            int itemCost = 0;
            // The coin price is tried first and the credit price only if there is no coin price;
            // whichever succeeds sets the icon and the discount text, and if neither does,
            // itemCost stays 0.
            if (a_Item.GetCost(a_DateTime, GameData.ShopItem.ECURRENCYTYPE.Coins, out itemCost, out discountText))
            {
                currencyIconSpriteName = m_CoinsIconSpriteName;
                costLabelKey = "Label_ItemPriceCoins";
            }
            else if (a_Item.GetCost(a_DateTime, GameData.ShopItem.ECURRENCYTYPE.Credits, out itemCost, out discountText))
            {
                currencyIconSpriteName = m_CreditsIconSpriteName;
                costLabelKey = "Label_ItemPriceCoins";
            }

            // A zero cost leaves cost null, so the block below hides every price widget; a cost of
            // 1500 shows as "1,500".
            if (itemCost > 0)
            {
                cost = itemCost.ToString("N0");
            }
        }

        if (m_Cost != null)
        {
            m_Cost.alpha = 1;

            if (m_Currency != null)
            {
                m_Currency.alpha = 1;
            }

            m_Cost.localize.key = costLabelKey;
            // For a priced item, exactly one of the cost and currency labels is visible, chosen by
            // isListedForFree.
            UICommon.ShowUIElements(m_Cost.gameObject, !isListedForFree);

            if (m_Currency != null)
            {
                m_Currency.localize.key = costLabelKey;
                UICommon.ShowUIElements(m_Currency.gameObject, isListedForFree);
            }

            if (cost != null)
            {
                m_Cost.localize.ReplacekeyWithString("Replace_ItemPrice", cost);
                if (m_Currency != null)
                {
                    m_Currency.localize.ReplacekeyWithString("Replace_ItemPrice", cost);
                }
            }
            else
            {
                // With no price string, both labels and the currency icon are hidden.
                isListedForFree = true;
                UICommon.ShowUIElements(m_Cost.gameObject, false);
                if (m_Currency != null)
                {
                    UICommon.ShowUIElements(m_Currency.gameObject, false);
                }
            }

            if (m_CurrencyIcon != null)
            {
                UICommon.ShowUIElements(m_CurrencyIcon.gameObject, !isListedForFree);
                if (!isListedForFree)
                {
                    m_CurrencyIcon.spriteName = currencyIconSpriteName;
                    m_CurrencyIcon.MakePixelPerfect();
                }
            }
        }

        if (m_Icon != null)
        {
            // The sprite is applied in the callback once the atlas is obtained, and until then the
            // icon stays as it was.
            if(!string.IsNullOrEmpty(a_Item.m_Atlas))
            {
                UICommon.GetAtlasAtPath(a_Item.m_Atlas, this,
                (a_Atlas) =>
                {
                    m_Icon.alpha = 1;
                    m_Icon.atlas = a_Atlas;
                    m_Icon.spriteName = a_Item.m_Icon;
                    m_Icon.MakePixelPerfect();
                });
            }
        }
        else if (m_IconTexture != null)
        {
            UICommon.LoadAndSetTexture(m_IconTexture, a_Item.m_Icon, false);
        }

        // Discount text comes only from GetCost, so coin packs never show a badge.
        if (!string.IsNullOrEmpty(discountText))
        {
            if (m_DiscountNode != null)
            {
                m_DiscountNode.SetActive(true);
            }

            if (m_DiscountLabel != null)
            {
                m_DiscountLabel.localize.ReplacekeyWithString("Replace_DiscountPercentage", discountText);
            }
        }
        else if (m_DiscountNode != null)
        {
            m_DiscountNode.SetActive(false);
        }
    }

    /// <summary>
    /// Hides by alpha rather than deactivating, so a later SetItem can show the same widgets again;
    /// m_Currency and the discount node are not touched.
    /// </summary>
    public void ClearItem()
    {
        if (m_Description != null)
        {
            m_Description.alpha = 0;
        }

        if (m_ItemName != null)
        {
            m_ItemName.alpha = 0;
        }

        if (m_Amount != null)
        {
            m_Amount.alpha = 0;
        }

        if (m_Cost != null)
        {
            m_Cost.alpha = 0;
        }

        if (m_Icon != null)
        {
            m_Icon.alpha = 0;
        }

        if (m_CurrencyIcon != null)
        {
            m_CurrencyIcon.alpha = 0;
        }

        UICommon.ShowUIElements(m_AmountGraphic, false);
    }
}
