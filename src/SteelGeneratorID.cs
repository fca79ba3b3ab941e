/// <summary>
/// Dictionary key pairing a district position with one of its steel generators.
/// </summary>
public struct SteelGeneratorID
{
    public readonly int DistrictID;
    public readonly uint GeneratorID;
    public SteelGeneratorID(int a_DistrictID, uint a_GeneratorID)
    {
        DistrictID = a_DistrictID;
        GeneratorID = a_GeneratorID;
    }
}
