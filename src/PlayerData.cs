/*
 * Holds one player's live profile: identity, currencies, rank, battle statistics, unit slots and
 * districts with their structures. It can be built fresh, copied from another PlayerData, or
 * loaded from a PlayerDataXML, which is in turn built from it for saving. GetUnit and SetUnit
 * index m_AvailableUnits by slot, and GetDistrict indexes m_Districts by district ID. Every paid
 * action ends in SpendAndUpdate, which lets CurrencyHelpers split the cost between credits and
 * coins. Steel collections are read as a snapshot keyed by SteelGeneratorID and later removed with
 * the same keys.
 */
using System.Linq;
using System.Collections.Generic;

public sealed class PlayerData
{
    /// <summary>
    /// Exposed read-only through m_MaxCredits.
    /// </summary>
    private const int MaxCredits = 9999999;

    public int m_UserId { get; private set; }

    public string m_Name;
    public Player.ENotificationTypes m_DisabledNotifications;

    public int m_Experience { get; private set; }
    public int m_Rank { get; private set; }

    public bool m_FBLinked { get; private set; }

    public int m_Credits;
    public int m_Coins;

    public int m_Trophies { get; set; }

    public int m_MaxCredits { get {
        return MaxCredits;
    }}

    public long m_MissionMedals;
    public int m_LastUnlockedMissionID;

    public int m_NumPVPAttacksWon { get; private set; }
    public int m_NumPVPAttacksLost { get; private set; }
    public int m_NumDefendedWon { get; private set; }
    public int m_NumDefendedLost { get; private set; }

    public int m_RecentWins { get; private set; }
    public int m_RecentLosses { get; private set; }
    public int m_RecentCredits { get; private set; }
    public int m_RecentTrophies { get; private set; }
    
    /// <summary>
    /// GetDistrict uses a position in this list as the district ID, and SteelGeneratorID keys use
    /// it as their district part. Entry 0 also receives the turret that AddDistrict adds for each
    /// district.
    /// </summary>
    public List<DistrictData> m_Districts { get; private set; }

    public int m_LastCompletedEventID;
    public int m_LastCompletedEventBossStageID;
    public long m_LastEventFinishTime;
    /// <summary>
    /// Indexed by district ID minus one; see GetDestructiblePresetID.
    /// </summary>
    public List<int> m_DestructiblePresetIDs { get; set; }

    /// <summary>
    /// One entry per slot, null for an empty slot; each constructor sizes it to
    /// GameData.TotalNumPlayerUnitSlots.
    /// </summary>
    public AvailableUnit[] m_AvailableUnits;
    /// <summary>
    /// Count of non-null slots, kept in step by CopyUnits, the loading constructor and RemoveUnit.
    /// </summary>
    public int m_NumUnitsOwned;

    public Ally m_BossAssistingAlly;

    public Player.ETutorialStages m_TutorialMask;
    public Player.EGuides m_GuidesMask;

    /// <summary>
    /// Set only by the constructors; the copy and XML constructors start it as an empty array.
    /// </summary>
    public readonly RecentRaidResult[] m_RecentRaids;

    public ChallengeProgressTable m_ChallengeProgress;

    public enum ERecentRaidDebug
    {
        DoNothing,
        GenerateRandomResults,
    }

    /// <summary>
    /// Starts with no districts, no preset IDs, all unit slots empty and zero currencies; the raid
    /// results array reference is stored as given.
    /// </summary>
    public PlayerData(int a_UserId, string a_UserName, int a_Rank, int a_Experience, bool a_FBLinked, RecentRaidResult[] a_RaidResults)
    {
        m_UserId = a_UserId;
        m_Name = a_UserName;
        m_Rank = a_Rank;
        m_Experience = a_Experience;
        m_FBLinked = a_FBLinked;

        m_RecentRaids = a_RaidResults;

        m_ChallengeProgress = new ChallengeProgressTable(GameData.Challenges);
        m_AvailableUnits = new AvailableUnit[GameData.TotalNumPlayerUnitSlots];

        m_Districts = new List<DistrictData>();
        m_DestructiblePresetIDs = new List<int>();
    }

    /// <summary>
    /// Scalar fields are copied directly. The preset list, unit slots and districts get new
    /// containers whose entries come from the units' and districts' own copy constructors. Recent
    /// raids start empty and challenge progress starts fresh instead of being taken from the
    /// source.
    /// </summary>
    public PlayerData(PlayerData a_PlayerData)
    {
        m_UserId = a_PlayerData.m_UserId;
        m_Name = a_PlayerData.m_Name;
        m_Rank = a_PlayerData.m_Rank;
        m_Experience = a_PlayerData.m_Experience;
        m_FBLinked = a_PlayerData.m_FBLinked;
        m_DisabledNotifications = a_PlayerData.m_DisabledNotifications;
        m_Credits = a_PlayerData.m_Credits;
        m_Coins = a_PlayerData.m_Coins;
        m_Trophies = a_PlayerData.m_Trophies;
        m_NumPVPAttacksWon = a_PlayerData.m_NumPVPAttacksWon;
        m_NumPVPAttacksLost = a_PlayerData.m_NumPVPAttacksLost;
        m_NumDefendedWon = a_PlayerData.m_NumDefendedWon;
        m_NumDefendedLost = a_PlayerData.m_NumDefendedLost;
        m_RecentCredits = a_PlayerData.m_RecentCredits;
        m_RecentTrophies = a_PlayerData.m_RecentTrophies;
        m_RecentWins = a_PlayerData.m_RecentWins;
        m_RecentLosses = a_PlayerData.m_RecentLosses;
        m_LastUnlockedMissionID = a_PlayerData.m_LastUnlockedMissionID;
        m_MissionMedals = a_PlayerData.m_MissionMedals;
        m_LastCompletedEventID = a_PlayerData.m_LastCompletedEventID;
        m_LastCompletedEventBossStageID = a_PlayerData.m_LastCompletedEventBossStageID;
        m_LastEventFinishTime = a_PlayerData.m_LastEventFinishTime;
        m_TutorialMask = a_PlayerData.m_TutorialMask;
        m_GuidesMask = a_PlayerData.m_GuidesMask;
        // A null source list becomes an empty one, so later lookups can read Count.
        if (a_PlayerData.m_DestructiblePresetIDs != null)
        {
            m_DestructiblePresetIDs = new List<int>(a_PlayerData.m_DestructiblePresetIDs);
        }
        else
        {
            m_DestructiblePresetIDs = new List<int>();
        }

        m_AvailableUnits = new AvailableUnit[GameData.TotalNumPlayerUnitSlots];
        // The array must exist before CopyUnits, which writes into it and recounts owned units.
        CopyUnits(a_PlayerData.m_AvailableUnits);

        CopyDistricts(a_PlayerData.m_Districts);

        m_RecentRaids = new RecentRaidResult[0];
        m_ChallengeProgress = new ChallengeProgressTable(GameData.Challenges);
    }

    /// <summary>
    /// Rebuilds live state from saved XML; the user ID and linked flag come from the caller because
    /// PlayerDataXML does not hold them.
    /// </summary>
    public PlayerData(int a_UserID, bool a_FBLinked, PlayerDataXML a_PlayerDataXML, ERecentRaidDebug a_RecentRaidDebug = ERecentRaidDebug.DoNothing)
    {
        m_UserId = a_UserID;
        m_Name = a_PlayerDataXML.m_Name;
        m_DisabledNotifications = a_PlayerDataXML.m_DisabledNotifications;
        m_Rank = a_PlayerDataXML.m_Rank;
        m_Experience = a_PlayerDataXML.m_Experience;
        m_FBLinked = a_FBLinked;
        m_Credits = a_PlayerDataXML.m_Credits;
        m_Coins = a_PlayerDataXML.m_Coins;
        m_Trophies = a_PlayerDataXML.m_Trophies;
        m_NumPVPAttacksWon = a_PlayerDataXML.m_NumPVPAttacksWon;
        m_NumPVPAttacksLost = a_PlayerDataXML.m_NumPVPAttacksLost;
        m_NumDefendedWon = a_PlayerDataXML.m_NumDefendedWon;
        m_NumDefendedLost = a_PlayerDataXML.m_NumDefendedLost;
        m_RecentCredits = a_PlayerDataXML.m_RecentCredits;
        m_RecentTrophies = a_PlayerDataXML.m_RecentTrophies;
        m_RecentWins = a_PlayerDataXML.m_RecentWins;
        m_RecentLosses = a_PlayerDataXML.m_RecentLosses;
        // The XML's CampaignProgress value is the last unlocked mission ID.
        m_LastUnlockedMissionID = a_PlayerDataXML.m_CampaignProgress;
        m_MissionMedals = a_PlayerDataXML.m_MissionMedals;
        m_LastCompletedEventID = a_PlayerDataXML.m_LastCompletedEventID;
        m_LastCompletedEventBossStageID = a_PlayerDataXML.m_LastCompletedEventBossStageID;
        m_LastEventFinishTime = a_PlayerDataXML.m_LastEventFinishTime;
        m_TutorialMask = a_PlayerDataXML.m_TutorialMask;
        m_GuidesMask = a_PlayerDataXML.m_GuidesMask;

        // This list must be filled before the districts below, which read it through
        // GetDestructiblePresetID.
        if (a_PlayerDataXML.m_DestructiblePresetIDs != null)
        {
            m_DestructiblePresetIDs = new List<int>(a_PlayerDataXML.m_DestructiblePresetIDs);
        }
        else
        {
            m_DestructiblePresetIDs = new List<int>();
        }

        // load units
        m_AvailableUnits = new AvailableUnit[GameData.TotalNumPlayerUnitSlots];
        m_NumUnitsOwned = 0;
        // XML entry i goes into slot i, so empty slots stay null at their positions.
        for(int unitIndex = 0; unitIndex < a_PlayerDataXML.m_AvailableUnits.Length; unitIndex++)
        {
        
            AvailableUnitDefinition unitDefinition = a_PlayerDataXML.m_AvailableUnits[unitIndex];
            if (unitDefinition != null)
            {
                GameData.UnitDefinition unit;
                // An entry whose unit ID has no definition in GameData is dropped: its slot stays
                // null and it is not counted.
                if (GameData.FindUnitDefinitionForUnitID(unitDefinition.m_UnitID, out unit))
                {
                    m_AvailableUnits[unitIndex] = new AvailableUnit(unit
                        , unitDefinition.m_UnitPoints
                        , unitDefinition.m_AttackOffset
                        , unitDefinition.m_DefenseOffset
                        , unitDefinition.m_SlotID);
                    m_NumUnitsOwned++;
                }
            }
        }

        if(a_PlayerDataXML.m_Districts != null)
        {
            m_Districts = new List<DistrictData>(a_PlayerDataXML.m_Districts);
            foreach(DistrictData district in m_Districts)
            {
                // Each district takes its preset from the list loaded above: district 2 reads
                // entry 1, and a district with no entry gets -1.
                district.SetDestructiblePresetID(GetDestructiblePresetID(district.m_DistrictID));
            }
        }
        else
        {
            m_Districts = new List<DistrictData>();
        }

        // Raid results and challenge progress are not part of the XML, so they start empty and
        // fresh.
        m_RecentRaids = new RecentRaidResult[0];
        m_ChallengeProgress = new ChallengeProgressTable(GameData.Challenges);
    }

    /// <summary>
    /// Replaces all eight counters at once; the only other changes to the attack counters are
    /// AddPVPWin and AddPVPLoss.
    /// </summary>
    public void SetStatistics(int a_AttacksWon, int a_AttacksLost, int a_DefenceWon, int a_DefenceLost, int a_RecentWins, int a_RecentLosses, int a_RecentCredits, int a_RecentTrophies)
    {
        m_NumPVPAttacksWon = a_AttacksWon;
        m_NumPVPAttacksLost = a_AttacksLost;
        m_NumDefendedWon = a_DefenceWon;
        m_NumDefendedLost = a_DefenceLost;
        m_RecentWins = a_RecentWins;
        m_RecentLosses = a_RecentLosses;
        m_RecentCredits = a_RecentCredits;
        m_RecentTrophies = a_RecentTrophies;
    }

    public void AddPVPWin()
    {
        m_NumPVPAttacksWon++;
    }

    public void AddPVPLoss()
    {
        m_NumPVPAttacksLost++;
    }

    /// <summary>
    /// Walks the first TotalNumPlayerUnitSlots entries, so the source array needs at least that
    /// many. Each unit goes through AvailableUnit's copy constructor and empty slots are cleared.
    /// The owned count is rebuilt from zero.
    /// </summary>
    public void CopyUnits(AvailableUnit[] a_SourceUnits)
    {
        int len = GameData.TotalNumPlayerUnitSlots;
        m_NumUnitsOwned = 0;
        for(int unitIndex = 0; unitIndex < len; unitIndex++)
        {
            if(a_SourceUnits[unitIndex] != null)
            {
                m_AvailableUnits[unitIndex] = new AvailableUnit(a_SourceUnits[unitIndex]);
                m_NumUnitsOwned++;
            }
            else
            {
                m_AvailableUnits[unitIndex] = null;
            }
        }
    }

    /// <summary>
    /// Replaces m_Districts with a new list that holds one DistrictData copy-constructed from each
    /// source entry, in the same order.
    /// </summary>
    public void CopyDistricts(List<DistrictData> a_Districts)
    {
        m_Districts = new List<DistrictData>(a_Districts.Count);
        foreach(DistrictData district in a_Districts)
        {
            m_Districts.Add(new DistrictData(district));
        }
    }

    /// <summary>
    /// Coins are granted only when the rank actually changes, while experience is always replaced.
    /// For example, at rank 4, UpdateRankAndXP(5, 20, 10) gives rank 5, 10 more coins and XP 20. A
    /// second call with rank 5 only sets XP.
    /// </summary>
    public void UpdateRankAndXP(int a_Rank, int a_XP, int a_Coins)
    {
        if (a_Rank != m_Rank)
        {
            m_Rank = a_Rank;
            m_Coins += a_Coins;
        }
        m_Experience = a_XP;
    }

    public void SetRank(int a_Rank, int a_Experience)
    {
        m_Rank = a_Rank;
        //Only for STUB, Ranking needs to be done by all.
        m_Experience = a_Experience;
    }

    /// <summary>
    /// The preset list is one-based by district: district 3 reads entry 2. A district ID of 0 or
    /// less, or one beyond the list, gives -1.
    /// </summary>
    public int GetDestructiblePresetID(int a_DistrictID)
    {
        int id = -1;
        if(a_DistrictID > 0
            && a_DistrictID <= m_DestructiblePresetIDs.Count)
        {
            return m_DestructiblePresetIDs[a_DistrictID - 1];
        }

        return id;
    }

    private AvailableUnit GetUnit(int a_UnitSlot)
    {
        return m_AvailableUnits[a_UnitSlot];
    }

    private void SetUnit(int a_UnitSlot, AvailableUnit a_Unit)
    {
        m_AvailableUnits[a_UnitSlot] = a_Unit;
    }

    /// <summary>
    /// Either slot may be empty, but both must be valid array indices. Each moved unit's own slot
    /// ID is updated to match its new position.
    /// </summary>
    public void SwapUnitsInSlots(int a_SlotA, int a_SlotB)
    {
        AvailableUnit unitA = GetUnit(a_SlotA);
        AvailableUnit unitB = GetUnit(a_SlotB);

        SetUnit(a_SlotA, unitB);
        SetUnit(a_SlotB, unitA);

        if(unitA != null)
        {
            unitA.SetSlotID(a_SlotB);
        }

        if (unitB != null)
        {
            unitB.SetSlotID(a_SlotA);
        }
    }

    /// <summary>
    /// Looks through slots 0 to MaxPlayerUnits - 1 for the lowest empty one and swaps the unit
    /// there; if none is empty, nothing moves.
    /// </summary>
    public void MoveUnitToArsenal(int a_UnitSlot)
    {
        // move unit to recycle bin / arsenal
        int slotCount = GameData.GameValues.MaxPlayerUnits;
        bool swapDone = false;
        for (int slotIndex = 0; slotIndex < slotCount; slotIndex++)
        {
            AvailableUnit unitInSlot = GetUnit(slotIndex);
            if (unitInSlot == null)
            {
                SwapUnitsInSlots(a_UnitSlot, slotIndex);
                swapDone = true;
                break;
            }
        }
    }

    /// <summary>
    /// CalculatePaymentCurrency decides how much of the cost comes from credits and how much from
    /// coins; only those two amounts are deducted here.
    /// </summary>
    private void SpendAndUpdate(int a_CreditCost)
    {
        int creditsTaken;
        int coinsTaken;
        int coinsNeeded;

        bool success = CurrencyHelpers.CalculatePaymentCurrency(m_Credits, m_Coins, a_CreditCost, out creditsTaken, out coinsTaken, out coinsNeeded);
        m_Credits -= creditsTaken;
        m_Coins -= coinsTaken;
    }

    /// <summary>
    /// Order: add the district, then charge the cost listed for its ID in
    /// GameData.DistrictsMetaData, then apply the rank, XP and coin update.
    /// </summary>
    public void UnlockDistrict(DistrictData a_UnlockedDistrictData, int a_NewRank, int a_XP, int a_Coins)
    {
        AddDistrict(a_UnlockedDistrictData);

        int districtID = a_UnlockedDistrictData.m_DistrictID;
        int cost = GameData.DistrictsMetaData[districtID].m_Cost;
        
        SpendAndUpdate(cost);
        UpdateRankAndXP(a_NewRank, a_XP, a_Coins);
    }

    /// <summary>
    /// Each added district also puts a turret into district 0's structures, with Index set to the
    /// new district's ID. If the list was empty, the district just added becomes entry 0 and
    /// receives its own turret.
    /// </summary>
    public void AddDistrict(DistrictData a_UnlockedDistrictData)
    {
        int districtID = a_UnlockedDistrictData.m_DistrictID;

        m_Districts.Add(a_UnlockedDistrictData);

        StructurePlacement turret = new StructurePlacement(GameData.EStructureType.Turret);
        turret.Index = districtID;
        m_Districts[0].m_Structures.Add(turret); // adds structure to main district
    }

    /// <summary>
    /// Builds the placement without adding it. Its Index is the number of structures of that type
    /// the district already holds, so the first generator gets 0 and the second gets 1.
    /// </summary>
    public StructurePlacement GetStructurePlacementForAdd(int a_DistrictID, GameData.StructureDefinition a_StructureDef, IntVector2 a_Position)
    {
        DistrictData districtData = GetDistrict(a_DistrictID);
        GameData.EStructureType structureType = a_StructureDef.m_StructureType;
        StructurePlacement structurePlacement = new StructurePlacement(structureType) { Position = a_Position, Index = districtData.GetStructureCount(structureType)};
        return structurePlacement;
    }

    public uint AddStructure(int a_DistrictID, GameData.StructureDefinition a_StructureDef, IntVector2 a_Position)
    {
        // This is computed before the Add below, so Index counts only the structures that already
        // exist.
        StructurePlacement structurePlacement = GetStructurePlacementForAdd(a_DistrictID, a_StructureDef, a_Position);
        DistrictData districtData = GetDistrict(a_DistrictID);

        // adds structure to given district
        districtData.m_Structures.Add(structurePlacement);

        // The charge depends on the district, through the definition's GetCostForDistrict.
        SpendAndUpdate(a_StructureDef.GetCostForDistrict(a_DistrictID));

        return structurePlacement.m_StructureID;
    }

    /// <summary>
    /// Records the destructible's index as removed in that district and charges its
    /// district-specific cost.
    /// </summary>
    public void DestroyDestructible(int a_DistrictID, int a_DestructibleIndex, GameData.StructureDefinition a_DestructibleDefinition)
    {
        int cost = a_DestructibleDefinition.GetCostForDistrict(a_DistrictID);
        DistrictData districtData = GetDistrict(a_DistrictID);
        districtData.m_RemovedDestructibleIndices.Add(a_DestructibleIndex);

        SpendAndUpdate(cost);
    }

    /// <summary>
    /// Finds the structure by ID and returns it with Level one higher; returns
    /// default(StructurePlacement) when the district has no structure with that ID.
    /// </summary>
    public StructurePlacement GetStructurePlacementForUpgrade(int a_DistrictID, uint a_StructureID)
    {
        DistrictData district = GetDistrict(a_DistrictID);
        for (int j = 0; j < district.m_Structures.Count; j++)
        {
            if (district.m_Structures[j].m_StructureID == a_StructureID)
            {
                StructurePlacement structurePlacement = district.m_Structures[j];
                structurePlacement.Level++;
                return structurePlacement;
            }
        }
        return default(StructurePlacement);
    }

    public void UpgradeStructure(int a_DistrictID, StructurePlacement a_ExistingStructure)
    {
        // The cost is taken from the structure as passed in, before the level is raised below.
        int cost = GameData.GetCostForUpgrade(a_DistrictID, a_ExistingStructure);
        uint structurePlacementID = a_ExistingStructure.m_StructureID;

        DistrictData district = GetDistrict(a_DistrictID);
        
        bool found = false;
        for (int j = 0; j < district.m_Structures.Count; j++)
        {
            if (district.m_Structures[j].m_StructureID == structurePlacementID)
            {
                StructurePlacement structurePlacement = district.m_Structures[j];
                structurePlacement.Level++;
                // The placement with the raised level is written back at the same position in the
                // district's list.
                district.m_Structures[j] = structurePlacement;
                found = true;
                break;
            }
        }

        SpendAndUpdate(cost);
    }

    /// <summary>
    /// The district ID is used directly as a list position, so IDs must match positions in
    /// m_Districts.
    /// </summary>
    private DistrictData GetDistrict(int a_DistrictID)
    {
        return m_Districts[a_DistrictID];
    }

    /// <summary>
    /// Clears the slot and lowers the owned count by one.
    /// </summary>
    public void RemoveUnit(int a_UnitSlotID)
    {
        SetUnit(a_UnitSlotID, null);
        m_NumUnitsOwned--;
    }

    public AvailableUnit EvolveUnit(int a_BaseUnitSlotID, int a_MaterialUnitSlotId)
    {
        AvailableUnit baseUnit = GetUnit(a_BaseUnitSlotID);
        AvailableUnit materialUnit = GetUnit(a_MaterialUnitSlotId);

        // The cost is read before EvolveWith changes the base unit.
        int cost = FusionFunctions.GetEvolutionCreditsCost(baseUnit);

        baseUnit.EvolveWith(materialUnit);
        
        RemoveUnit(a_MaterialUnitSlotId);

        SpendAndUpdate(cost);

        return baseUnit;
    }

    public AvailableUnit FuseUnits(int a_BaseUnitSlotID, int[] a_MaterialUnitSlotIDs)
    {
        // The cost is read from the slot array before any material slot is cleared.
        int fusionCost = FusionFunctions.GetFusionCost(m_AvailableUnits, a_BaseUnitSlotID, a_MaterialUnitSlotIDs);

        // gather all material units into a list
        List<AvailableUnit> materials = GetUnitList(a_MaterialUnitSlotIDs);

        AvailableUnit baseUnit = GetUnit(a_BaseUnitSlotID);
        baseUnit.FuseWith(materials);

        int num = a_MaterialUnitSlotIDs.Length;
        // The materials were gathered before this loop because RemoveUnit nulls their slots.
        for(int materialIndex = 0; materialIndex < num; materialIndex++)
        {
            RemoveUnit(a_MaterialUnitSlotIDs[materialIndex]);
        }

        SpendAndUpdate(fusionCost);

        return baseUnit;
    }

    /// <summary>
    /// Keeps the given order; an empty slot yields a null entry.
    /// </summary>
    public List<AvailableUnit> GetUnitList(int[] a_SlotIds)
    {
        List<AvailableUnit> materials = new List<AvailableUnit>(a_SlotIds.Length);

        for(int slotIndex = 0; slotIndex < a_SlotIds.Length; slotIndex++)
        {
            materials.Add(GetUnit(a_SlotIds[slotIndex]));
        }

        return materials;
    }

    /// <summary>
    /// Each value comes from the generator's CloneSteelCollections. The key pairs the district's
    /// list position with the generator's key in that district's map.
    /// </summary>
    public Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> GetUnprocessedSteelCollections()
    {
        Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> unprocessedCollectons = new Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>>();
        for(int districtIndex = 0; districtIndex < m_Districts.Count; districtIndex++)
        {
            DistrictData curDistrict = m_Districts[districtIndex];
            foreach(KeyValuePair<uint, SteelGenerator> steelGenerator in curDistrict.m_SteelGenerators)
            {
                unprocessedCollectons.Add(new SteelGeneratorID(districtIndex, steelGenerator.Key), steelGenerator.Value.CloneSteelCollections());
            }
        }

        return unprocessedCollectons;
    }

    /// <summary>
    /// Counterpart to GetUnprocessedSteelCollections: each key's district position and generator
    /// key locate the generator, and the listed collections are removed from it.
    /// </summary>
    public void RemoveProcessedSteelCollections(Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections)
    {
        foreach(KeyValuePair<SteelGeneratorID, List<SteelGenerator.SteelCollection>> pair in a_ProcessedSteelCollections)
        {
            SteelGeneratorID generatorID = pair.Key;
            DistrictData curDistrict = m_Districts[generatorID.DistrictID];
            SteelGenerator steelGenerator = curDistrict.GetSteelGenerator(generatorID.GeneratorID, false);
            steelGenerator.RemoveSteelCollections(pair.Value);
        }
        
    }
}
