/// <summary>
/// Static rules for fusing and evolving an AvailableUnit. A unit can be fused only while its Level
/// is below MaxLevel(), and IsUnitMaxLevel and IsUnitMaxRarityLevel give the same answer. Evolution
/// is allowed when the unit definition names a non-negative target unit ID.
/// </summary>
public static class FusionFunctions
{
  public static bool IsUnitMaxRarityLevel(AvailableUnit a_Unit)
  {
    return a_Unit.Level >= a_Unit.MaxLevel();
  }

  public static bool IsUnitMaxLevel(AvailableUnit a_Unit)
  {
    return IsUnitMaxRarityLevel(a_Unit);
  }

  public static bool CanFuseUnit(AvailableUnit a_Unit)
  {
    return !IsUnitMaxLevel(a_Unit);
  }

  public static int GetFusionCost(AvailableUnit[] a_AvailableUnits, int a_BaseUnitSlotID, int[] a_MaterialUnitSlotIDs)
  {
    ValidateUnitIndex(a_AvailableUnits, a_BaseUnitSlotID);

    int base_fusion_cost = a_AvailableUnits[a_BaseUnitSlotID].FusionCost;

    // The base unit adds only a percentage of its FusionCost, while each material slot adds its
    // full FusionCost. A slot ID listed twice is counted twice, and an empty material array leaves
    // just the base percentage.
    int cost = MathFunctions.GetPercent(base_fusion_cost, GameData.GameValues.FusionBaseUnitCostPercentage);
    for (int i = 0; i < a_MaterialUnitSlotIDs.Length; i++)
    {
      int index = a_MaterialUnitSlotIDs[i];
      ValidateUnitIndex(a_AvailableUnits, index);

      cost += a_AvailableUnits[index].FusionCost;
    }

    return cost;
  }

  private static void ValidateUnitIndex(AvailableUnit[] a_AvailableUnits, int a_Index)
  {
  }
  
  public static bool CanEvolveUnit(AvailableUnit a_Unit)
  {
    return (a_Unit.m_UnitDefinition.m_EvolvesToUnitID >= 0);
  }
  
  public static int GetEvolutionCreditsCost(AvailableUnit a_Unit)
  {
    return a_Unit.m_UnitDefinition.m_EvolveCreditsCost;
  }

}
