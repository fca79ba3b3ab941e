using System;
using System.Collections.Generic;
using UnityEngine;

public static class PlayerFunctions
{
    /// <summary>
    /// Falls back to 1 when the rank has no unlock data, so the division in GetProgressToNextRank
    /// never uses zero.
    /// </summary>
    public static int GetRankUpExperienceCostForRank(int a_Rank)
    {
        int experienceCost = 1; // default to something to avoid a div by zero
        GameData.RankUnlocks unlocks;
        if(GameData.GetRankUnlocks(a_Rank, out unlocks))
        {
            experienceCost = unlocks.m_RankUpExperienceCost;
        }

        return experienceCost;
    }

    /// <summary>
    /// Returns experience as a fraction of the rank-up cost, for example 150 of 300 gives 0.5. A
    /// cost of zero or less returns 1.
    /// </summary>
    public static float GetProgressToNextRank(int a_Rank, int a_Experience)
    {
        int rankUpExperienceCost = GetRankUpExperienceCostForRank(a_Rank);
        if(rankUpExperienceCost > 0)
        {
            return (float)a_Experience / (float)rankUpExperienceCost;
        }

        return 1.0f;
    }

    /// <summary>
    /// Every newly unlocked district is given one generator and one roadblock.
    /// </summary>
    private static readonly GameData.EStructureType[] s_MandatoryStructureTypes = new GameData.EStructureType[]
    {
        GameData.EStructureType.Generator,
        GameData.EStructureType.Roadblock,
    };

    /// <summary>
    /// Places the mandatory structures at level-1 definitions. District 1 always uses the first
    /// valid position and every other district picks one at random.
    /// </summary>
    public static DistrictData CreateUnlockedDistrictData<T>(int a_DistrictID, int a_DestructiblePresetID, DistrictGrid a_DistrictGrid, Grid<T> a_GridFilled, Action<IntVector2, GameData.EStructureType> a_StructureAddedCallback = null) where T: class
    {
        DistrictData districtData = new DistrictData();
        districtData.m_DistrictID = a_DistrictID;
        districtData.SetDestructiblePresetID(a_DestructiblePresetID);

        foreach (GameData.EStructureType structureType in s_MandatoryStructureTypes)
        {
            GameData.StructureDefinition structureDefinition;
            GameData.FindValidStructureDefinition(structureType, 1, out structureDefinition);

            IntVector2 position;
            if(structureType == GameData.EStructureType.Roadblock)
            {
                // find a position for the odd/even roadblocks
                List<IntVector2> validPositions = BaseEditorFunctions.GetValidPositionsFor(a_DistrictGrid, a_GridFilled, structureDefinition);

                // lets start generator vs roadblocks checks
                int positionIndex = (a_DistrictID == 1) ? 0 : UnityEngine.Random.Range(0, validPositions.Count);
                // Throws if no valid roadblock position exists.
                position = validPositions[positionIndex];
            }
            else // this applies for the generators structure type
            {
                if(a_DistrictID == 1) // partner district should be able to always drill, front end manages the state of the other district
                {
                    // First valid
                    BaseEditorFunctions.FindFirstValidPosition(a_DistrictGrid, a_GridFilled, structureDefinition, out position);
                }
                else // every new district generator is generated randomly
                {
                    // Random valid
                    BaseEditorFunctions.FindRandomValidPosition(a_DistrictGrid, a_GridFilled, structureDefinition, out position);
                }
            }

            // instantly finish structure construction for the structures
            StructurePlacement newStructure = new StructurePlacement(structureType);
            // The callback lets the caller mark each placed cell, so later structures do not get
            // the same spot.
            newStructure.Position = position;
            districtData.m_Structures.Add(newStructure);
            if(a_StructureAddedCallback != null)
            {
                a_StructureAddedCallback(position, structureType);
            }
        }

        return districtData;
    }
}
