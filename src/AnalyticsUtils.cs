/*
 * Builds the string-keyed parameter dictionaries that go with analytics events, and sends mission
 * reward events through AnalyticsManager.TrackEcon. A caller takes a new dictionary from one of
 * the Create methods, extends that same dictionary with the Add methods, and then tracks it. Most
 * keys join a lowercased econ type to a prefix or suffix, such as steel_earn or earn_act. Keys are
 * mostly inserted with Dictionary.Add, which throws when the key is already present. Currency
 * amounts go through IncreaseAmount instead, so repeated amounts are summed.
 */
using System;
using System.Collections.Generic;


public static class AnalyticsUtils
{
    /// <summary>
    /// Sums level, attack and defense over two groups of a player's units. The first group is the
    /// squad, found through the slot each squad index maps to. The second is every filled slot from
    /// the first base slot to the end of the array. Squad slots are read without a null check, so
    /// each one must hold a unit. Empty base slots are skipped, and only filled ones raise
    /// NumBaseUnits.
    /// </summary>
    public static AnalyticsBaseStrengthStats CalculateBaseStrengthStats(PlayerData a_PlayerData)
    {
        AnalyticsBaseStrengthStats stats = new AnalyticsBaseStrengthStats();

        // The mission squad
        for (int i = 0; i < BaseEditorFunctions.NumSquadSlots; i++)
        {
            AvailableUnit unit = a_PlayerData.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(i)];
            stats.SquadTotalLevel += unit.Level;
            stats.SquadTotalAttackValue += unit.UIAttackValue;
            stats.SquadTotalDefenseValue += unit.UIDefenseValue;
        }

        // The base units
        for (int i = BaseEditorFunctions.GetUnitSlotID(0, 0); i < a_PlayerData.m_AvailableUnits.Length; i++)
        {
            var unit = a_PlayerData.m_AvailableUnits[i];
            if(unit != null)
            {
                stats.NumBaseUnits += 1;
                stats.BaseUnitsTotalLevel += unit.Level;                
                stats.BaseUnitsTotalAttackValue += unit.UIAttackValue;
                stats.BaseUnitsTotalDefenseValue += unit.UIDefenseValue;
            }         
        }

        return stats;
    }

    /// <summary>
    /// Adds the value to the parameter's amount, or sets it if the parameter is missing or not a number.
    /// </summary>
    public static void IncreaseAmount(Dictionary<string, string> a_EventParams, string a_Parameter, int a_ValueToAdd)
    {
        string str;
        if (a_EventParams.TryGetValue(a_Parameter, out str))
        {
            int amount;
            // Example: a stored "5" plus 3 becomes "8", while a stored "abc" is replaced by "3".
            // The result is written back as a string.
            if (int.TryParse(str, out amount))
            {
                amount += a_ValueToAdd;
                a_EventParams[a_Parameter] = amount.ToString();
            }
            else
            {
                a_EventParams[a_Parameter] = a_ValueToAdd.ToString();
            }
        }
        else
        {
            a_EventParams.Add(a_Parameter, a_ValueToAdd.ToString());
        }
    }

    /// <summary>
    /// Creates the basic event parameters for an economic event. (i.e. acquiring item)
    /// </summary>
    /// <param name="a_EconType">What type of economic balances are given?</param>
    /// <param name="a_EconTypeParam">What was the source of this economic event?</param>
    /// <param name="a_EconAct">How were the balances gained/lost? (i.e. buying, selected reward from environment, etc)
    ///                         Used to specify action taken to obtain balances, like "buying" from shop, "selling" to shop, etc.</param>
    public static Dictionary<string, string> CreateEconParameters(EAnalyticsEconType a_EconType, string a_EconTypeParam, string a_EconAct)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        // For Earn the keys become earn_type and earn_act. They are the first keys in a new
        // dictionary, so these Add calls cannot collide.
        eventParams.Add(a_EconType.ToString().ToLower() + "_type", a_EconTypeParam);
        eventParams.Add(a_EconType.ToString().ToLower() + "_act", a_EconAct);

        return eventParams;
    }

    /// <summary>
    /// Creates the basic event parameters for an economic event. (i.e. acquiring item)
    /// </summary>
    /// <param name="a_EconType">What type of economic balances are given?</param>
    /// <param name="a_EconTypeParam">What was the source of this economic event?</param>
    /// <param name="a_EconAct">How were the balances gained/lost? (i.e. buying, selected reward from environment, etc)
    ///                         Used to specify action taken to obtain balances, like "buying" from shop, "selling" to shop, etc.</param>
    /// <param name="a_SteelAmount">Amount of steel used/gained in this economic event (if any) -- Optional (only add if >0)</param>
    /// <param name="a_GoldAmount">Amount of gold used/gained in this economic event (if any) -- Optional (only add if >0)</param>
    /// <param name="a_TrophiesAmount">Amount of trophies used/gained in this economic event (if any) -- Optional (only add if >0)</param>
    public static Dictionary<string, string> CreateEconParameters(EAnalyticsEconType a_EconType, string a_EconTypeParam, string a_EconAct,
        int a_SteelAmount, int a_GoldAmount, int a_TrophiesAmount = 0)
    {
        // Starts from the two base keys, then adds an amount key only when that amount is above
        // zero; zero and negative amounts leave no key. Example: Spend with steel 200 and gold 0
        // gives steel_spend = "200" and no gold key.
        Dictionary<string, string> eventParams = CreateEconParameters(a_EconType, a_EconTypeParam, a_EconAct);
        if (a_SteelAmount > 0)
        {
            eventParams.Add("steel_" + a_EconType.ToString().ToLower(), a_SteelAmount.ToString());
        }

        if (a_GoldAmount > 0)
        {
            eventParams.Add("gold_" + a_EconType.ToString().ToLower(), a_GoldAmount.ToString());
        }

        if (a_TrophiesAmount > 0)
        {
            eventParams.Add("trophies_" + a_EconType.ToString().ToLower(), a_TrophiesAmount.ToString());
        }

        return eventParams;
    }

    /// <summary>
    /// Writes the same type and act under both the spend and earn keys. CreateFuseEvolveParameters
    /// uses it, because its spend and earn sides share one type and act.
    /// </summary>
    public static Dictionary<string, string> CreateEconSpendEarnParameters(string a_EconType, string a_EconAct)
    {
        Dictionary<string, string> eventParams = new Dictionary<string, string>();
        eventParams.Add("spend_type", a_EconType);
        eventParams.Add("spend_act", a_EconAct);
        eventParams.Add("earn_type", a_EconType);
        eventParams.Add("earn_act", a_EconAct);

        return eventParams;
    }

    /// <summary>
    /// Adds keys only when a unit definition exists for the item's UnitID; otherwise the dictionary
    /// is left unchanged. The item carries unit points rather than a level, so the level is derived
    /// from the definition's m_UPReqCurve.
    /// </summary>
    public static void AddEconUnitParameters(Dictionary<string, string> a_EventParams, EAnalyticsEconType a_EconType, ItemContent_Unit a_Unit)
    {
        GameData.UnitDefinition unitDefinition;
        if(GameData.FindUnitDefinitionForUnitID(a_Unit.UnitID, out unitDefinition))
        {
            // Get level on unit based on UnitPoints
            int unitLevel = 1;
            GameData.ProgressionCurve expPerLevelCurve = unitDefinition.m_UPReqCurve;
            // Counts up from level 1 while the points required for the next level are covered.
            // Example: if the curve gives 100 at level 2, 250 at level 3 and 500 at level 4, then
            // 260 points stop at level 3. The loop ends only when the curve exceeds UnitPoints at
            // some level.
            while (expPerLevelCurve.EvaluateToInt(unitLevel + 1) <= a_Unit.UnitPoints)
            {
                ++unitLevel;
            }

            // Passes the definition's m_Rarity unchanged, whereas the AvailableUnit overload adds
            // one to Rarity.
            AddEconUnitParameters(a_EventParams, a_EconType, unitDefinition.m_ClassName, unitDefinition.m_Rarity, unitLevel);
        }
    }

    public static void AddEconUnitParameters(Dictionary<string, string> a_EventParams, EAnalyticsEconType a_EconType, AvailableUnit a_Unit)
    {
        // Uses the unit's stored Level directly and passes Rarity + 1, the same rarity number that
        // GetFuseEvolveAct writes.
        AddEconUnitParameters(a_EventParams, a_EconType, a_Unit.m_UnitDefinition.m_ClassName, a_Unit.Rarity + 1, a_Unit.Level);
    }

    public static void AddEconUnitParameters(Dictionary<string, string> a_EventParams, EAnalyticsEconType a_EconType, 
                                                    string a_UnitClass, int a_UnitRarity, int a_UnitLevel)
    {
        // Example: class Scout, rarity 2 and Earn give unit_scout_2_earn = "1" and
        // unit_scout_2_level_earn = the level. A second unit with the same class, rarity and econ
        // type in one dictionary makes Add throw, since both keys already exist.
        string unitDescriptor = "unit_" + a_UnitClass.ToLower() + "_" + a_UnitRarity.ToString() + "_";
        string econTypeString = a_EconType.ToString().ToLower();
        a_EventParams.Add(unitDescriptor + econTypeString, "1");
        a_EventParams.Add(unitDescriptor + "level_" + econTypeString, a_UnitLevel.ToString());
    }


    /// <summary>
    /// Add item's economic parameters (steel/gold/... amounts, unit names, card counts, etc)
    /// </summary>
    /// <param name="a_EventParams">The parameters to add possible new parameters to (specific to the item). Must already have at least type and act parameters.</param>
    /// <param name="a_Item">The item to check for additional economic event parameters.</param>
    public static void AddEconParameters(Dictionary<string, string> a_EventParams, EAnalyticsEconType a_EconType, ItemContent a_Item)
    {
        // Unit items add descriptor keys, which cannot repeat within one dictionary. Credit, coin
        // and fuel amounts are summed into steel_, gold_ and fuel_ keys that end in the econ type,
        // so several such rewards accumulate. Xp and any unlisted item type add nothing.
        switch(a_Item.ItemType)
        {
            case ItemContent.EItemType.Unit:
                // Each case pairs the as cast with a null check. An item whose ItemType does not
                // match its actual class is therefore skipped.
                ItemContent_Unit unit = a_Item as ItemContent_Unit;
                if (unit != null)
                {
                    AddEconUnitParameters(a_EventParams, a_EconType, unit);
                }
                break;
            case ItemContent.EItemType.Credits:
                ItemContent_Credits credits = a_Item as ItemContent_Credits;
                if (credits != null)
                {
                    IncreaseAmount(a_EventParams, "steel_" + a_EconType.ToString().ToLower(), credits.Amount);
                }
                break;
            case ItemContent.EItemType.Coins:
                ItemContent_Coins coins = a_Item as ItemContent_Coins;
                if (coins != null)
                {
                    IncreaseAmount(a_EventParams, "gold_" + a_EconType.ToString().ToLower(), coins.Amount);
                }
                break;
            case ItemContent.EItemType.Xp:
                // Can't do
                break;
            case ItemContent.EItemType.Fuel:
                ItemContent_Fuel fuel = a_Item as ItemContent_Fuel;
                if (fuel != null)
                {
                    IncreaseAmount(a_EventParams, "fuel_" + a_EconType.ToString().ToLower(), fuel.Amount);
                }
                break;

        }
    }

    /// <summary>
    /// The keys are always steel_spend and gold_spend, whatever the econ type. With no Player
    /// instance, the whole cost is recorded as steel. With one, CalculatePaymentCurrency splits the
    /// cost into steel and gold parts from the player's Credits and Coins. Only parts above zero
    /// are recorded.
    /// </summary>
    public static void AddSteelSpendParameters(Dictionary<string, string> a_EventParams, int a_SteelCost)
    {
        int steelCost = a_SteelCost;
        int goldCost = 0;
        Player player;
        if(Player.TryGetInstance(out player)) {
            CurrencyHelpers.CalculatePaymentCurrency(player.Credits, player.Coins, a_SteelCost, out steelCost, out goldCost);
        }

        if(goldCost > 0)
        {
            IncreaseAmount(a_EventParams, "gold_spend", goldCost);
        }

        if(steelCost > 0)
        {
            IncreaseAmount(a_EventParams, "steel_spend", steelCost);
        }
    }

    public static string GetFuseEvolveAct(AvailableUnit a_BaseUnit)
    {
        // Example: a unit of class Scout with Rarity 2 and Level 12 gives scout_3_level_12.
        return a_BaseUnit.m_UnitDefinition.m_ClassName.ToLower() + "_" + (a_BaseUnit.Rarity + 1).ToString() + "_level_" + a_BaseUnit.Level.ToString();
    }

    public static Dictionary<string, string> CreateFuseEvolveParameters(string a_EconType, string a_EconAct, int a_SteelCost, AvailableUnit a_BaseUnit, AvailableUnit a_ResultUnit, int a_MaterialUnitsCombinedLevel, int a_MaterialUnitsUsed)
    {
        // The cost and the base unit go on the spend side, and the result unit on the earn side.
        // The two unit descriptors end in spend and earn, so a base and a result of the same class
        // and rarity do not collide.
        Dictionary<string, string> eventParams = CreateEconSpendEarnParameters(a_EconType, a_EconAct);
        AddSteelSpendParameters(eventParams, a_SteelCost);
        AddEconUnitParameters(eventParams, EAnalyticsEconType.Spend, a_BaseUnit);
        AddEconUnitParameters(eventParams, EAnalyticsEconType.Earn, a_ResultUnit);
        eventParams.Add("base_unit_id", a_BaseUnit.m_UnitDefinition.m_UnitID.ToString());
        eventParams.Add("base_unit_level", a_BaseUnit.Level.ToString());
        eventParams.Add("material_units_combined_level", a_MaterialUnitsCombinedLevel.ToString());
        eventParams.Add("material_units_used", a_MaterialUnitsUsed.ToString());

        return eventParams;
    }

    public static void TrackMissionRewards(PlayableMission a_Mission, int a_SteelGained, List<ItemContent> a_AllRewards)
    {
        // gameState becomes the act of every event sent below. Campaign, chapter end and tutorial
        // map to campaign, PVP to raid and boss events to event; any other type leaves the act
        // empty.
        string gameState = string.Empty;
        switch(a_Mission.MissionType)
        {
            case GameData.EMissionType.CAMPAIGN:
            case GameData.EMissionType.CHAPTEREND:
            case GameData.EMissionType.TUTORIAL:
                gameState = "campaign";
                break;
            case GameData.EMissionType.PVP:
                gameState = "raid";
                break;
            case GameData.EMissionType.BOSSEVENT:
                gameState = "event";
                break;
            default:
                break;
        }

        Dictionary<string, string> eventParams = CreateEconParameters(
                                                        EAnalyticsEconType.Earn,
                                                        "mission_reward",
                                                        gameState);

        // steel_earn is set first, so credit rewards handled by AddEconParameters are summed onto
        // it through IncreaseAmount. Example: 100 steel gained plus a 50-credit reward gives
        // steel_earn = "150".
        eventParams.Add("steel_earn", a_SteelGained.ToString());
        foreach (ItemContent reward in a_AllRewards)
        {
            if (reward.ItemType != ItemContent.EItemType.Unit) // Add all other than units to base param
            {
                AddEconParameters(eventParams, EAnalyticsEconType.Earn, reward);
            }
        }

        // The combined event for all non-unit rewards is sent before any unit event.
        AnalyticsManager.Get().TrackEcon(eventParams);
        // Track units in separate economic events
        foreach (ItemContent reward in a_AllRewards)
        {
            if (reward.ItemType == ItemContent.EItemType.Unit) // Add units to separate event to prevent tracker from overwriting unit amounts (use Increase)
            {
                // Each unit gets a fresh dictionary with the same type and act. Two units of the
                // same class and rarity therefore never meet in one dictionary, where Add would
                // throw.
                Dictionary<string, string> unitEventParams = CreateEconParameters(
                                                                    EAnalyticsEconType.Earn,
                                                                    "mission_reward",
                                                                    gameState);
                AddEconParameters(unitEventParams, EAnalyticsEconType.Earn, reward);
                AnalyticsManager.Get().TrackEcon(unitEventParams);
            }
        }
    }

    /// <summary>
    /// Returns null for any mission type other than campaign, chapter end, boss event and PVP,
    /// including TUTORIAL, so callers must check the result. Boss-event and PVP missions are cast
    /// to their subclasses; the cast throws InvalidCastException if MissionType and the object's
    /// class disagree.
    /// </summary>
    public static Dictionary<string, string> GetCommonMissionEventParameters(PlayableMission a_Mission)
    {
        Dictionary<string, string> eventParams = null;

        switch (a_Mission.MissionType)
        {
            case GameData.EMissionType.CAMPAIGN:
            case GameData.EMissionType.CHAPTEREND:
                eventParams = new Dictionary<string, string>();
                eventParams.Add("env", "campaign");
                eventParams.Add("target", a_Mission.MissionID.ToString());

                break;
            case GameData.EMissionType.BOSSEVENT:

                EventPlayableMission eventMission = (EventPlayableMission)a_Mission;

                eventParams = new Dictionary<string, string>();
                eventParams.Add("env", "event");
                eventParams.Add("target", eventMission.BossEventStage.m_BossEvent.m_EventID.ToString());
                eventParams.Add("stage", eventMission.BossEventStage.m_StageID.ToString());
                // An empty string is sent when no ally was used.
                eventParams.Add("used_ally_uid", eventMission.Ally != null ? eventMission.Ally.UserID : string.Empty);

                break;
            case GameData.EMissionType.PVP:
                PVPPlayableMission pvpMission = (PVPPlayableMission)a_Mission;
                // Opponent strength comes from CalculateBaseStrengthStats, so every opponent squad
                // slot must hold a unit.
                AnalyticsBaseStrengthStats opponentStats = CalculateBaseStrengthStats(pvpMission.OpponentPlayerData);

                eventParams = new Dictionary<string, string>();
                eventParams.Add("env", "raid");
                eventParams.Add("target", pvpMission.OpponentUserId);
                eventParams.Add("opponent_rank", pvpMission.OpponentRank.ToString());
                eventParams.Add("opponent_trophies", pvpMission.OpponentPlayerData.m_Trophies.ToString());
                eventParams.Add("opponent_squad_total_level", opponentStats.SquadTotalLevel.ToString());
                eventParams.Add("opponent_squad_total_attack", opponentStats.SquadTotalAttackValue.ToString());
                eventParams.Add("opponent_squad_total_defense", opponentStats.SquadTotalDefenseValue.ToString());
                eventParams.Add("opponent_base_units_total_level", opponentStats.BaseUnitsTotalLevel.ToString());
                eventParams.Add("opponent_base_units_total_attack", opponentStats.BaseUnitsTotalAttackValue.ToString());
                eventParams.Add("opponent_base_units_total_defense", opponentStats.BaseUnitsTotalDefenseValue.ToString());
                eventParams.Add("opponent_base_num_units", opponentStats.NumBaseUnits.ToString());
                eventParams.Add("opponent_districts_unlocked", pvpMission.OpponentPlayerData.m_Districts.Count.ToString());

                break;
            default:
                break;
        }

        if (eventParams != null)
        {
            // Squad keys use a 1-based prefix, so the first unit gives unit1_id, unit1_level,
            // unit1_attack_offset and unit1_defense_offset. Each SquadUnits entry must be
            // non-null. The offsets are the DPS and health bonuses converted by UICommon into
            // their displayed values.
            for (int i = 0; i < a_Mission.SquadUnits.Length; ++i)
            {
                var unit = a_Mission.SquadUnits[i];
                string unitPrefix = "unit" + (i + 1).ToString() + "_";
                eventParams.Add(unitPrefix + "id", unit.m_UnitDefinition.m_UnitID.ToString());
                eventParams.Add(unitPrefix + "level", unit.Level.ToString());
                eventParams.Add(unitPrefix + "attack_offset", UICommon.GetUIAttackValue(unit.DPSBonus).ToString());
                eventParams.Add(unitPrefix + "defense_offset", UICommon.GetUIDefenseValue(unit.HealthBonus).ToString());
            }
        }

        return eventParams;
    }

    /// <summary>
    /// Adds the battle-end keys to a_EventParams. That dictionary must not yet hold type, result,
    /// steel_gained, xp_gained or any reward_N_item_id key.
    /// </summary>
    public static void AddCommonMissionFinishEventParameters(Dictionary<string, string> a_EventParams, PlayableMission a_Mission, bool a_HasWon, int a_EnemiesKilledPercentage, int a_SteelGained, List<ItemContent> a_AllRewards)
    {
        // The medal starts at Bronze and can only rise.
        EMedalType medal = EMedalType.Bronze;
        if (a_Mission.MissionType == GameData.EMissionType.BOSSEVENT)
        { //Boss events uses the medal calculation for gold but no XP multiplying
            medal = EMedalType.Gold;
        }
        else
        {
            int silverTreshHold = 0;
            int goldTreshHold = 0;
            GameData.GetMedalTreshold(a_Mission.MissionType, out silverTreshHold, out goldTreshHold);

            // Gold is checked first, so a percentage that meets both thresholds gets Gold.
            // Example: with silver 50 and gold 80, 65 percent gives Silver and 40 percent stays
            // Bronze.
            if (a_EnemiesKilledPercentage >= goldTreshHold)
            {
                medal = EMedalType.Gold;
            }
            else if (a_EnemiesKilledPercentage >= silverTreshHold)
            {
                medal = EMedalType.Silver;
            }
        }

        // XP is computed even on a loss, with the medal passed in. Unlisted mission types report
        // 0.
        int xpGained = 0;
        switch (a_Mission.MissionType)
        {
            case GameData.EMissionType.CAMPAIGN:
            case GameData.EMissionType.CHAPTEREND:
            case GameData.EMissionType.TUTORIAL:
                xpGained = GameData.GetCampaignXP(a_Mission.Definition, a_HasWon, a_Mission.SpecialEvent, medal);
                break;
            case GameData.EMissionType.PVP:
                PVPPlayableMission pvpMission = (PVPPlayableMission)a_Mission;
                xpGained = GameData.GetPVPXP(pvpMission.OpponentRank, a_HasWon, a_Mission.SpecialEvent, medal);
                break;
            case GameData.EMissionType.BOSSEVENT:
                EventPlayableMission eventMission = (EventPlayableMission)a_Mission;
                xpGained = GameData.GetEventXP(eventMission.BossEventStage, a_HasWon, a_Mission.SpecialEvent);
                break;
            default:
                break;
        }

        a_EventParams.Add("type", "battle_end");
        // A win reports the medal's integer value. A loss reports EMedalType.Loss, whatever medal
        // was computed.
        a_EventParams.Add("result", ((int)(a_HasWon ? medal : EMedalType.Loss)).ToString());
        a_EventParams.Add("steel_gained", a_SteelGained.ToString());
        a_EventParams.Add("xp_gained", xpGained.ToString());
        for (int i = 0; i < a_AllRewards.Count; ++i)
        {
            // Reward keys are 1-based, so reward_1_item_id holds the first reward in the list.
            a_EventParams.Add("reward_" + (i + 1).ToString() + "_item_id", a_AllRewards[i].GetItemID());
        }
    }
}
