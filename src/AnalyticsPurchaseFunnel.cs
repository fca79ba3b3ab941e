using System;
using UnityEngine;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////////////////////////////
/// This script emits a sequence of events through the analytics package, specific to a
/// player purchasing something from the game shops.
/// This script is used by the AnalyticsPurchaseFunnelHelper script to create an instance
/// of this class and manage its lifetime.
//////////////////////////////////////////////////////////////////////////////////////////

public class AnalyticsPurchaseFunnel
{
    public AnalyticsPurchaseFunnel(ESource a_Source, bool a_IsUpsell = false)
    {
        m_Source = a_Source;
        m_IsUpsell = a_IsUpsell;
    }

    public ESource Source { get { return m_Source; } }

    public bool IsCompleted { get { return m_Completed; } }

    // NOTE: Steel and Fuel values may be known AFTER the TryToSpend step has been sent, so they can't simply be passed in there.
    public void SetItemID(string a_ItemID, int? a_SteelValue = null, int? a_FuelValue = null)
    {
        m_ItemID = a_ItemID;
        m_SteelValue = a_SteelValue;
        m_FuelValue = a_FuelValue;
    }
    
    public void MarkCancel()
    {
        m_Cancelled = true;
    }

    public void MarkCompleted()
    {
        m_Completed = true;
    }
    
    // If the funnel has been completed (ie, an item has been confirmed and the transition to transition storage is successful)
    // don't send out further events, they're probably just false positives. 
    public void TrackStep( EStep a_Step )
    {
        if( m_Completed == false )
        {
            string sourceName = m_Source.ToString().ToLowerInvariant();
            
            if (m_IsUpsell == true)
            {
                sourceName = "upsell_" + sourceName;
            }
                        
            if (m_Cancelled == true)
            {
                sourceName = "cancel_" + sourceName;
            }
            
            var eventParams = new Dictionary<string, string>()
            {
                { "step", a_Step.ToString().ToLowerInvariant() },
                { "source", sourceName },
            };
            
            if (string.IsNullOrEmpty(m_ItemID) == false)
            {
                eventParams.Add("item_id", m_ItemID);
            }
            
            if (m_SteelValue.HasValue == true)
            {
                eventParams.Add("steel_value", m_SteelValue.Value.ToString());
            }
            
            if (m_FuelValue.HasValue == true)
            {
                eventParams.Add("fuel_value", m_FuelValue.Value.ToString());
            }
            
            AnalyticsManager.Get().Track("om_funnel_purchase", eventParams);
        }
    }
    
    // values of ESource.toString().toLower() are used in the analytics parameters
    public enum ESource
    {
        HQ = 0,
        Promo,
        Score,
        Unit_Select,
        Shop,
        Completed_Shop,
        Build_Structure,
        Upgrade_Structure,
        Destroy_Destructible,
        Unlock_District,
        Fusion,
        Evolution,
        Campaign,
        Raid,
        Event
    }

    // values of EStep.toString().toLower() are used in the analytics parameters
    public enum EStep
    {
        Try_Spend = 0,
        Enter_Shop,
        Select_Item,
        Select_Item_NotEnough,
        Complete_Purchase
    }

    private readonly ESource m_Source;
    private readonly bool m_IsUpsell = false;
    private string m_ItemID;
    private int? m_SteelValue;
    private int? m_FuelValue;
    private bool m_Cancelled;
    private bool m_Completed;
}
