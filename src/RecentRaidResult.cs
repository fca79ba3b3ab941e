
/// <summary>
/// Read-only summary of one raid against the player: the attacker's name and rank, the medal,
/// credits and trophies, the squad, and per-district attack details. PlayerData holds an array of
/// these.
/// </summary>
public sealed class RecentRaidResult
{
    public readonly string Name;
    public readonly int Rank;
    public readonly int Medal;
    public readonly int Credits;
    public readonly int Trophies;
    public readonly PackedRaidSquad Squad;
    public readonly DistrictAttackInfo[] Districts;

    public RecentRaidResult(string a_Name, int a_Rank, int a_Medal, int a_Credits, int a_Trophies, PackedRaidSquad a_Squad, DistrictAttackInfo[] a_Districts)
    {
        Name = a_Name;
        Rank = a_Rank;
        Medal = a_Medal;
        Credits = a_Credits;
        Trophies = a_Trophies;
        Squad = a_Squad;
        Districts = a_Districts;
    }

    /// <summary>
    /// Returns true when no district has a route other than NotReached, including when Districts is
    /// empty.
    /// </summary>
    public bool IsForfeit()
    {
        bool result = true;

        for (int districtIndex = Districts.Length - 1; districtIndex >= 0; districtIndex--)
        {
            if (Districts[districtIndex].RouteTaken != DistrictAttackInfo.ERoute.NotReached)
            {
                result = false;
            }
        }
        
        return result;
    }
}
