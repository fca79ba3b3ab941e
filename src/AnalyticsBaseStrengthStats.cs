using UnityEngine;

//////////////////////////////////////////////////////////////////////////////////////////
/// This script stores total base unit strength state as a serialisable data object.
//////////////////////////////////////////////////////////////////////////////////////////

public sealed class AnalyticsBaseStrengthStats
{
    public int SquadTotalLevel;
    public int SquadTotalAttackValue;
    public int SquadTotalDefenseValue;
    public int BaseUnitsTotalLevel;
    public int BaseUnitsTotalAttackValue;
    public int BaseUnitsTotalDefenseValue;
    public int NumBaseUnits;
}
