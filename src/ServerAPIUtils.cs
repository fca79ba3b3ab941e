/*
 * Computes mission, building and rank results on the client from GameData tables and the current
 * Player, using the same callback shapes as the ServerAPI methods. The attack start methods charge
 * energy through a PlayerUpdateCache. The finish, build and unlock methods turn an XP gain into a
 * RankUpData via CalculateRankXPCoinsAndUpdateEnergy, which also refills energy for each rank
 * gained. Reward units are random gacha items placed into the free slot IDs the caller supplies,
 * taken from the front of the array.
 */
using System;
using System.Collections.Generic;

public static class ServerAPIUtils
{
    /// <summary>
    /// Charges the energy cost of the first CAMPAIGN entry in GameData.MissionTypes, or nothing if
    /// there is none, then invokes the callback. Both the callback and the cache are used without a
    /// null check.
    /// </summary>
    public static void StartCampaignAttack(PlayerUpdateCache a_PlayerUpdateCache, Action a_Callback)
    {
        int requiredEnergy = 0;
        GameData.MissionType campaignMissionType = Array.Find(GameData.MissionTypes, t => t.m_Type == GameData.EMissionType.CAMPAIGN);
        if (campaignMissionType != null)
        {
            requiredEnergy = campaignMissionType.m_EnergyCost;
        }

        ServerAPIUtils.UpdateEnergySeconds(requiredEnergy, a_PlayerUpdateCache);

        a_Callback();
    }

    /// <summary>
    /// Builds a PlayerData from the current player's data, sets its rank to the opponent's rank
    /// while keeping its experience, and derives the raid generator credits from that same
    /// PlayerData. The raided districts therefore come from the current player's own base.
    /// </summary>
    public static void StartPVPAttack(Opponent a_Opponent, PlayerUpdateCache a_PlayerUpdateCache, Action<PlayerData, RaidDistricts> a_Callback)
    {
        int requiredEnergy = 0;
        GameData.MissionType pvpMissionType = Array.Find(GameData.MissionTypes, t => t.m_Type == GameData.EMissionType.PVP);
        if (pvpMissionType != null)
        {
            requiredEnergy = pvpMissionType.m_EnergyCost;
        }

        ServerAPIUtils.UpdateEnergySeconds(requiredEnergy, a_PlayerUpdateCache);

        PlayerData playerData = new PlayerData(Player.Get().Data);
        playerData.SetRank(a_Opponent.Rank, playerData.m_Experience);

        a_Callback(playerData, ServerAPIUtils.CreateDistrictGeneratorDataFromPlayerData(playerData));
    }

    public static void FinishCampaignAttack(Int32 a_MissionID, bool a_HasWon, Int32 a_EnemiesTotal, Int32 a_EnemiesKilled, Int32[] a_FreeUnitIndices, bool a_Aborted, PlayerUpdateCache a_PlayerUpdateCache, Action<FinishMissionData, List<ItemContent>> a_Callback)
    {
        // Same as the full overload with a_IsCoreGameTutorial set to false, so at most two free
        // slots are used.
        FinishCampaignAttack(a_MissionID, a_HasWon, a_EnemiesTotal, a_EnemiesKilled, a_FreeUnitIndices, a_Aborted, false, a_PlayerUpdateCache, a_Callback);
    }

    /// <summary>
    /// Does nothing at all when a_Callback is null, not even the XP and energy update. On a win
    /// that was not aborted, free slots are used in order: first a chapter-end gacha unit on a
    /// first clear, then the normal reward unit, then an extra tutorial unit. For example, a
    /// first-cleared chapter end in the tutorial with three slots sends slot [0] to GachaRewards
    /// and slots [1] and [2] to Rewards.
    /// </summary>
    public static void FinishCampaignAttack(Int32 a_MissionID, bool a_HasWon, Int32 a_EnemiesTotal, Int32 a_EnemiesKilled, Int32[] a_FreeUnitIndices, bool a_Aborted, bool a_IsCoreGameTutorial, PlayerUpdateCache a_PlayerUpdateCache, Action<FinishMissionData, List<ItemContent>> a_Callback)
    {
        int currentIndex = 0;
        if (a_Callback != null)
        {
            List<ItemContent> Rewards = new List<ItemContent>();
            List<ItemContent> GachaRewards = new List<ItemContent>();

            GameData.MissionDefinition missionDef;
            GameData.FindMissionForID(a_MissionID, out missionDef);
            EMedalType medal = ServerAPIUtils.GetMedal(GameData.EMissionType.CAMPAIGN, a_EnemiesKilled, a_EnemiesTotal);

            // XP is computed for losses too; only an aborted run gives zero.
            int GainedXP = a_Aborted ? 0 : GameData.GetCampaignXP(missionDef, a_HasWon, null, medal);

            if (a_HasWon == true && a_Aborted == false)
            {
                // Gates both the coin gacha item and the chapter-end unit, so replaying a
                // completed mission earns neither.
                var alreadyDone = Player.Get().IsCampaignMissionCompleted(a_MissionID);
                if (!alreadyDone)
                {
                    if (missionDef.MissionType == GameData.EMissionType.CAMPAIGN
                     || missionDef.MissionType == GameData.EMissionType.CHAPTEREND)
                    {
                        GachaRewards.Add(new ItemContent_Coins(1, new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack)));
                    }
                }

                // Each gold medal grants 2 attack unit items instead of 1
                int coefficient = (medal == EMedalType.Gold) ? 2 : 1;

                if (a_FreeUnitIndices.Length > currentIndex && missionDef.MissionType == GameData.EMissionType.CHAPTEREND  && !alreadyDone)
                {
                    // The coefficient is passed as the unit level, which CreateRandomGachaItem
                    // turns into unit points through the unit's UPReqCurve.
                    GachaRewards.Add(ServerAPIUtils.CreateRandomGachaItem(coefficient, a_FreeUnitIndices[currentIndex], ItemSourceGacha.EGachaType.Attack));
                    ++currentIndex;
                }

                if (a_FreeUnitIndices.Length > currentIndex)
                {
                    Rewards.Add(ServerAPIUtils.CreateRandomGachaItem(coefficient, a_FreeUnitIndices[currentIndex], ItemSourceGacha.EGachaType.Attack));
                    ++currentIndex;
                }

                if (a_IsCoreGameTutorial && a_FreeUnitIndices.Length > currentIndex)
                {
                    Rewards.Add(ServerAPIUtils.CreateRandomGachaItem(coefficient, a_FreeUnitIndices[currentIndex], ItemSourceGacha.EGachaType.Attack));
                    ++currentIndex;
                }
            }

            RankUpData newRankInfo;
            CalculateRankXPCoinsAndUpdateEnergy(a_PlayerUpdateCache, GainedXP, out newRankInfo);

            a_Callback(new FinishMissionData(newRankInfo, Rewards, null, null), GachaRewards);
        }
    }

    /// <summary>
    /// Unlike the campaign version, rank and energy are updated even when a_Callback is null.
    /// a_Trophies is passed through unchanged, and a win yields at most one reward unit, placed in
    /// the first free slot.
    /// </summary>
    public static void FinishPVPAttack(int a_DefenderRank, int a_Trophies, bool a_HasWon, Int32 a_EnemiesTotal, Int32 a_EnemiesKilled, Int32[] a_FreeUnitIndices, bool a_Aborted, PlayerUpdateCache a_PlayerUpdateCache, Action<FinishMissionData, int> a_Callback)
    {
        List<ItemContent> Rewards = new List<ItemContent>();

        EMedalType medal = ServerAPIUtils.GetMedal(GameData.EMissionType.PVP, a_EnemiesKilled, a_EnemiesTotal);
        int GainedXP = a_Aborted ? 0 : GameData.GetPVPXP(a_DefenderRank, a_HasWon, null, medal);

        if (a_HasWon && (a_Aborted == false))
        {
            // Each gold medal grants 2 attack unit items instead of 1
            int unitLevel = (medal == EMedalType.Gold) ? 2 : 1;

            Rewards = GenerateRandomAttackItems(unitLevel, a_FreeUnitIndices);
        }

        RankUpData newRankInfo;
        CalculateRankXPCoinsAndUpdateEnergy(a_PlayerUpdateCache, GainedXP, out newRankInfo);

        if (a_Callback != null)
        {
            a_Callback(new FinishMissionData(newRankInfo, Rewards, null, null), a_Trophies);
        }
    }

    /// <summary>
    /// Only the first non-null input among NewStructure, LevelUpId and Destructible is costed; if
    /// none is set, the cost and XP stay zero. The XP is MathFunctions.GetPercent applied to that
    /// cost with SteelToXPPercentage.
    /// </summary>
    public static void RequiredUpdateBase(BaseUpdateInput a_Input, PlayerUpdateCache a_PlayerUpdateCache, Boolean a_Tutorial, Action<RankUpData, DateTime?, CurrencyData, ChallengeUpdates> a_Success)
    {
        Int32 cost = 0;
        GameData.StructureDefinition structureDefinition;
        // Starts with no value and gets one only for a silo: DateTime.MinValue for a new silo
        // during the tutorial, otherwise the player's current UTC time. A silo level-up always
        // gets the current time.
        DateTime? datetime = new DateTime?();
        if(a_Input.NewStructure != null )
        {
            StructurePlacement placement = new StructurePlacement(a_Input.NewStructure.Value.Id, a_Input.NewStructure.Value.Pos);
            GameData.FindStructureDefinition(placement.StructureType, placement.Level, out structureDefinition);
            cost = structureDefinition.GetCostForDistrict(a_Input.WorkingDistrict);
            if (placement.StructureType == GameData.EStructureType.Silo)
            {
                if (a_Tutorial)
                {
                    datetime = DateTime.MinValue;
                }
                else
                {
                    datetime = Player.Get().NowUTC;
                }
            }
        }
        else if(a_Input.LevelUpId != null)
        {
            StructurePlacement placement = new StructurePlacement(a_Input.LevelUpId.Value, 0);
            GameData.FindStructureDefinition(placement.StructureType, placement.Level , out structureDefinition);
            cost = structureDefinition.GetCostForDistrict(a_Input.WorkingDistrict);
            if (placement.StructureType == GameData.EStructureType.Silo)
            {
                datetime = Player.Get().NowUTC;
            }
        }
        else if(a_Input.Destructible != null)
        {
            int presetId = Player.Get().Data.GetDestructiblePresetID(a_Input.WorkingDistrict);
            GameData.DestructiblePreset destructiblePreset =  GameData.FindDestructiblePreset(presetId,a_Input.WorkingDistrict);
            // The destructible's level comes from the working district's preset, indexed by
            // a_Input.Destructible.
            int level = destructiblePreset.Placements[a_Input.Destructible.Value].Level;
            GameData.FindValidStructureDefinition(GameData.EStructureType.Destructible, level, out structureDefinition);
            cost = structureDefinition.GetCostForDistrict(a_Input.WorkingDistrict);
        }

        
        int gainedXP = MathFunctions.GetPercent(cost, GameData.GameValues.SteelToXPPercentage);

        RankUpData newRankInfo;
        CalculateRankXPCoinsAndUpdateEnergy(a_PlayerUpdateCache, gainedXP, out newRankInfo);

        if (a_Success != null)
        {
            a_Success(newRankInfo, datetime, null, null);
        }
    }

    /// <summary>
    /// DistrictsMetaData is indexed directly by a_DistrictId, and the challenge updates passed to
    /// the callback are always null.
    /// </summary>
    public static void UnlockDistrict(Int32 a_DistrictId, PlayerUpdateCache a_PlayerUpdateCache, Action<RankUpData, ChallengeUpdates> a_Success)
    {
        // District 1 always grants 200 XP; other districts convert their cost with the steel-to-XP
        // percentage.
        Int32 gainedXP =  a_DistrictId == 1? 200 :  MathFunctions.GetPercent(GameData.DistrictsMetaData[a_DistrictId].m_Cost , GameData.GameValues.SteelToXPPercentage);

        RankUpData newRankInfo;
        CalculateRankXPCoinsAndUpdateEnergy(a_PlayerUpdateCache, gainedXP, out newRankInfo);

        if (a_Success != null)
        {
            a_Success(newRankInfo, null);
        }
    }

    public static ItemContent CreateRandomGachaItem(Int32 a_UnitLevel, Int32 a_FreeSlotID, ItemSourceGacha.EGachaType a_GachaType)
    {
        return CreateRandomGachaItem(GameData.GetRandomUnitID(), a_UnitLevel, a_FreeSlotID, a_GachaType);
    }

    /// <summary>
    /// Unit points come from evaluating the unit's UPReqCurve at a_UnitLevel. The unit is placed in
    /// a_FreeSlotID, with zeros for the two remaining numeric arguments.
    /// </summary>
    public static ItemContent CreateRandomGachaItem(Int32 a_UnitId, Int32 a_UnitLevel, Int32 a_FreeSlotID, ItemSourceGacha.EGachaType a_GachaType)
    {
        GameData.UnitDefinition unitDef = null;
        GameData.FindUnitDefinitionForUnitID(a_UnitId, out unitDef);
        return new ItemContent_Unit(a_FreeSlotID, unitDef.m_UnitID, unitDef.m_UPReqCurve.EvaluateToInt(a_UnitLevel), 0, 0, new ItemSourceGacha(a_GachaType));
    }

    /// <summary>
    /// Uses only the first free slot: an empty array gives an empty list, and any further indices
    /// are ignored.
    /// </summary>
    public static List<ItemContent> GenerateRandomAttackItems(Int32 a_UnitLevel, Int32[] a_FreeUnitIndices)
    {
        List<ItemContent> rewardItems = new List<ItemContent>();

        int currentIndex = 0;

        if (a_FreeUnitIndices.Length > currentIndex)
        {
            rewardItems.Add(ServerAPIUtils.CreateRandomGachaItem(a_UnitLevel, a_FreeUnitIndices[currentIndex], ItemSourceGacha.EGachaType.Attack));
            ++currentIndex;
        }

        return rewardItems;
    }

    public static EMedalType GetMedal(GameData.EMissionType a_MissionType, Int32 a_EnemiesKilled, Int32 a_EnemiesTotal)
    {
        // The percentage is an integer and truncates, so 7 of 9 killed gives 700 / 9 = 77. With no
        // enemies the result is 0% instead of a division by zero.
        int killedPercentage = ((a_EnemiesTotal == 0) ? 0 : ((a_EnemiesKilled * 100) / a_EnemiesTotal));

        Int32 silverThreshold;
        Int32 goldThreshold;
        GameData.GetMedalTreshold(a_MissionType, out silverThreshold, out goldThreshold);

        // The gold threshold gives gold and the silver threshold gives silver; below both, the
        // result is bronze.
        if (killedPercentage >= goldThreshold)
        {
            return EMedalType.Gold;
        }

        if (killedPercentage >= silverThreshold)
        {
            return EMedalType.Silver;
        }

        return EMedalType.Bronze;
    }

    /// <summary>
    /// Adds the gain to the current XP and spends it rank by rank while the rank is below the
    /// maximum. For example, at rank 3 with 80 XP, a gain of 50, a rank-3 cost of 100 and a rank-4
    /// cost of 200: 130 becomes 30 at rank 4, the loop stops, and the result is RankUpData(4, 30,
    /// 1).
    /// </summary>
    public static void CalculateRankXPCoinsAndUpdateEnergy(PlayerUpdateCache a_PlayerUpdateCache, Int32 a_GainedXP, out RankUpData a_RankUpData)
    {
        Int32 currentRank = Player.Get().Rank;
        Int32 currentRankXP = Player.Get().Experience + a_GainedXP;

        while (currentRankXP >= PlayerFunctions.GetRankUpExperienceCostForRank(currentRank) && currentRank < GameData.GetMaximumRank())
        {
            currentRankXP -= PlayerFunctions.GetRankUpExperienceCostForRank(currentRank);
            currentRank += 1;

            // Each rank gained refills energy to MaxEnergy × SecondsPerEnergy seconds. A null
            // cache skips the refill, but the rank result is still computed.
            if (a_PlayerUpdateCache != null)
            {
                a_PlayerUpdateCache.UpdateEnergy(GameData.GameValues.MaxEnergy * GameData.GameValues.SecondsPerEnergy);
            }
        }

        // At the maximum rank, leftover XP is dropped, including when the player was already at
        // the maximum before the gain.
        if (currentRank == GameData.GetMaximumRank())
        {
            currentRankXP = 0;
        }

        int rewardCoins = currentRank - Player.Get().Rank;

        a_RankUpData = new RankUpData(currentRank, currentRankXP, rewardCoins);
    }

    /// <summary>
    /// Subtracts the cost in seconds: 5 energy at 360 seconds per energy removes 1800 seconds. The
    /// result is not clamped here, and the cache must not be null.
    /// </summary>
    public static void UpdateEnergySeconds(int a_RequiredEnergy, PlayerUpdateCache a_PlayerUpdateCache)
    {
        Int32 currentEnergySeconds = a_PlayerUpdateCache.GetEnergySeconds();
        currentEnergySeconds -= (a_RequiredEnergy * GameData.GameValues.SecondsPerEnergy);
        a_PlayerUpdateCache.UpdateEnergy(currentEnergySeconds);
    }

    /// <summary>
    /// Creates one GeneratorCredits per district in list order, mapping each steel generator's
    /// structure ID to the steel it has generated, measured against the placement with the same ID.
    /// The keys come from a dictionary, so Add never meets a duplicate.
    /// </summary>
    static public RaidDistricts CreateDistrictGeneratorDataFromPlayerData(PlayerData a_PlayerData)
    {
        RaidDistricts raidDistricts = new RaidDistricts();
        for (int districtId = 0; districtId < a_PlayerData.m_Districts.Count; ++districtId)
        {
            GeneratorCredits generatorCredits = new GeneratorCredits();
            DistrictData playerDistrict = a_PlayerData.m_Districts[districtId];
            foreach (KeyValuePair<uint, SteelGenerator> kvp in playerDistrict.m_SteelGenerators)
            {
                StructurePlacement structure = playerDistrict.m_Structures.Find(a_Placement => a_Placement.m_StructureID == kvp.Key);
                generatorCredits.StructureIdToCredits.Add(kvp.Key, kvp.Value.GetGeneratedSteel(structure));
            }

            raidDistricts.DistrictGenerators.Add(generatorCredits);
        }

        return raidDistricts;
    }
}
