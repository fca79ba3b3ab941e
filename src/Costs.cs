/*
 * Keeps two static tables of cost records, one for credits and one for coins, each keyed by item
 * ID and rebuilt by the matching setter from a data-file array. The lookups find a record by ID
 * and expand its four numbered slots into a fresh list of time-bounded costs, through
 * GetCostRanges and then ParseCostTimeStrings for each slot. A lookup returns false until its
 * setter has been given a non-null array. A slot that fails to parse is logged and left out, and
 * the other slots still load.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Stores the cost of various essentially micro-transactions.
/// </summary>
public static class Costs
{
    public const string m_GachaItemName = "gacha";
    public const string m_EnergyItemName = "energy";
    public const string m_CoinsItemName = "hc";
    public const string m_CreditsItemName = "credits";

    /// <summary>
    /// Null until SetCreditCosts gets a non-null array, and null again when it gets null;
    /// GetCreditCosts returns false while it is null.
    /// </summary>
    private static Dictionary<string, GameData.Cost> m_CreditCosts;
    private static Dictionary<string, GameData.Cost> m_CoinCosts;

    /// <summary>
    /// Converts string representations of DateTime to actual Datetimes - can throw exceptions on parse
    /// </summary>
    public static void ParseStartEndTimes(string a_StartUTCString, string a_EndUTCString, out DateTime a_StartUTC, out DateTime a_EndUTC)
    {
        // An empty or null start leaves the range open back to DateTime.MinValue, and an empty end
        // leaves it open up to DateTime.MaxValue; other text goes to DateTime.Parse, which throws
        // FormatException on text it cannot read.
        a_StartUTC = string.IsNullOrEmpty(a_StartUTCString) ? DateTime.MinValue : DateTime.Parse(a_StartUTCString);
        a_EndUTC = string.IsNullOrEmpty(a_EndUTCString) ? DateTime.MaxValue : DateTime.Parse(a_EndUTCString);
    }

    public static bool GetCreditCosts(string a_CostItemID, out List<GameData.CostPerTime> a_CreditCosts)
    {
        if (m_CreditCosts != null
            && !string.IsNullOrEmpty(a_CostItemID))
        {
            GameData.Cost costItem;
            if (m_CreditCosts.TryGetValue(a_CostItemID, out costItem))
            {
                // A new list is built on every call, so the caller gets its own list rather than
                // one held in the table.
                a_CreditCosts = GetCostRanges(costItem);
                return true;
            }
        }

        // The out value must be set on every path; null together with false covers a missing
        // table, an empty ID and an unknown ID alike.
        a_CreditCosts = null;
        return false;
    }

    public static bool GetCoinCosts(string a_CostItemID, out List<GameData.CostPerTime> a_CoinCosts)
    {
        if (m_CoinCosts != null
            && !string.IsNullOrEmpty(a_CostItemID))
        {
            GameData.Cost costItem;
            if (m_CoinCosts.TryGetValue(a_CostItemID, out costItem))
            {
                a_CoinCosts = GetCostRanges(costItem);
                return true;
            }
        }
        a_CoinCosts = null;
        return false;
    }

    /// <summary>
    /// Constructs a list of cost ranges from a Cost item.
    /// </summary>
    private static List<GameData.CostPerTime> GetCostRanges(GameData.Cost a_CostItem)
    {
        // Slots are added in order 1 to 4 and skipped slots leave no gap, so a record with only
        // slots 1 and 3 filled gives a two-item list whose second entry is slot 3.
        List<GameData.CostPerTime> ret = new List<GameData.CostPerTime>();
        ParseCostTimeStrings(a_CostItem.m_StartUTC1, a_CostItem.m_EndUTC1, a_CostItem.m_Cost1Str, a_CostItem.m_Cost1DiscountText, ret);
        ParseCostTimeStrings(a_CostItem.m_StartUTC2, a_CostItem.m_EndUTC2, a_CostItem.m_Cost2Str, a_CostItem.m_Cost2DiscountText, ret);
        ParseCostTimeStrings(a_CostItem.m_StartUTC3, a_CostItem.m_EndUTC3, a_CostItem.m_Cost3Str, a_CostItem.m_Cost3DiscountText, ret);
        ParseCostTimeStrings(a_CostItem.m_StartUTC4, a_CostItem.m_EndUTC4, a_CostItem.m_Cost4Str, a_CostItem.m_Cost4DiscountText, ret);

        return ret;
    }

    /// <summary>
    /// Parse cost string
    /// </summary>
    private static void ParseCostTimeStrings(string a_StartUTC, string a_EndUTC, string a_Cost, string a_DiscountText, List<GameData.CostPerTime> a_Destination)
    {
        try
        {
            // A slot counts only when its cost text is set; start and end strings without a cost
            // are ignored.
            if (!string.IsNullOrEmpty(a_Cost))
            {
                // The cost is parsed before the dates, so text such as "abc" or a value beyond
                // Int32 range throws here, is caught below, and adds nothing.
                int cost = Int32.Parse(a_Cost);
                DateTime startUTC, endUTC;

                ParseStartEndTimes(a_StartUTC, a_EndUTC, out startUTC, out endUTC);
                a_Destination.Add(new GameData.CostPerTime(startUTC, endUTC, cost, a_DiscountText));
            }
        }
        catch(Exception e)
        {
            // The exception is logged and not rethrown, so GetCostRanges goes on to the remaining
            // slots.
            Debug.LogError("Costs.ParseCostTimeStrings(): " + e.Message);
        }
    }

    /// <summary>
    /// Sets the credit costs specified by the data files.
    /// </summary>
    public static void SetCreditCosts(GameData.Cost[] a_NewCreditCosts)
    {
        if (a_NewCreditCosts != null)
        {
            // The table is filled in a local dictionary and assigned only at the end, so lookups
            // see either the old table or the finished new one.
            Dictionary<string, GameData.Cost> newCost = new Dictionary<string, GameData.Cost>(a_NewCreditCosts.Length);
            foreach (GameData.Cost itemCost in a_NewCreditCosts)
            {
                if (!string.IsNullOrEmpty(itemCost.m_ItemID))
                {
                    try
                    {
                        // Dictionary.Add throws ArgumentException on a repeated ID; the first
                        // record with that ID stays and later ones are logged and dropped.
                        newCost.Add(itemCost.m_ItemID, itemCost);
                    }
                    catch (ArgumentException e)
                    {
                        Debug.LogError("Credit Cost Item with ID " + itemCost.m_ItemID + " is duplicated! " + e.Message);
                    }
                }
                else
                {
                    Debug.LogError("Invalid ItemID for credit cost item!");
                }
            }

            m_CreditCosts = newCost;
        }
        else
        {
            // A null array clears the table, so later credit lookups return false.
            m_CreditCosts = null;
        }
    }

    /// <summary>
    /// Sets the coin costs specified by the data files.
    /// </summary>
    public static void SetCoinCosts(GameData.Cost[] a_NewCoinCosts)
    {
        if (a_NewCoinCosts != null)
        {
            Dictionary<string, GameData.Cost> newCosts = new Dictionary<string, GameData.Cost>(a_NewCoinCosts.Length);
            foreach (GameData.Cost itemCost in a_NewCoinCosts)
            {
                if (!string.IsNullOrEmpty(itemCost.m_ItemID))
                {
                    try
                    {
                        newCosts.Add(itemCost.m_ItemID, itemCost);
                    }
                    catch (ArgumentException e)
                    {
                        Debug.LogError("Coin Cost Item with ID " + itemCost.m_ItemID + " is duplicated! " + e.Message);
                    }
                }
                else
                {
                    Debug.LogError("Invalid ItemID for coin cost item!");
                }
            }

            m_CoinCosts = newCosts;
        }
        else
        {
            // Unlike SetCreditCosts, a null array here is logged as an error before the table is
            // cleared.
            Debug.LogError("No coin cost items!");
            m_CoinCosts = null;
        }
    }
}
