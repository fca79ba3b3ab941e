/// <summary>
/// Per-district outcome of a raid: whether it was unlocked, the state of its two key buildings and
/// which route the attacker took.
/// </summary>
public sealed class DistrictAttackInfo
{
    public enum EBuildingState
    {
        NotBuilt,
        Protected,
        Destroyed,
    }

    public enum ERoute
    {
        // Cannot be equal to Lower or Upper
        // in case of a timeout, the attacker can be stopped at any place, so he didn't finished a route
        NotReached,
        Upper,
        Lower,
    }
    public readonly int DistrictID;
    public readonly bool Unlocked;
    public readonly EBuildingState PowerPlantState;
    public readonly EBuildingState FoundryState;
    public readonly ERoute RouteTaken;
    public readonly bool AttackerKilledInThisDistrict;

    public DistrictAttackInfo(int a_DistrictID, bool a_Unlocked, EBuildingState a_PowerPlantState,  EBuildingState a_FoundryState, ERoute a_RouteTaken, bool a_AttackerKilledInThisDistrict)
    {
        DistrictID = a_DistrictID;
        Unlocked = a_Unlocked;
        PowerPlantState = a_PowerPlantState;
        FoundryState = a_FoundryState;
        RouteTaken = a_RouteTaken;
        AttackerKilledInThisDistrict = a_AttackerKilledInThisDistrict;
    }
}
