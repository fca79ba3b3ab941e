/*
 * Base for reward items: each subclass fixes its ItemType and builds an ID string, and all keep
 * the optional ItemSource given at construction. ContainsUnit reports whether any item in a
 * sequence is a unit; it is false for an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ItemContent
{
    public enum EItemType
    {
        Unit,
        Credits,
        Coins,
        Xp,
		Fuel
    };
    readonly ItemSource m_SourceInfo;
    public abstract EItemType ItemType { get; }
    public abstract string GetItemID();

    protected ItemContent(ItemSource a_Source)
    {
        m_SourceInfo = a_Source;
    }

    public ItemSource Source
    {
        get
        {
            return m_SourceInfo;
        }
    }

    public static bool ContainsUnit(IEnumerable<ItemContent> a_Items)
    {
        return ContainsItemType(a_Items, EItemType.Unit);
    }

    private static bool ContainsItemType(IEnumerable<ItemContent> a_Items, EItemType a_ItemType)
    {
        return a_Items.Any(a_Item => a_Item.ItemType == a_ItemType);
    }
}
