/*
 * Value-type records describing one update to a base: unit moves, per-district structure moves,
 * steel collections, the working district and optional single changes. Because these are structs,
 * every List field is null until it is assigned, and each nullable field uses null to mean no
 * value was given.
 */
using System.Collections.Generic;

public struct BaseUpdateInput
{
    public List<MovedUnitInput> UnitMoves;
    public List<StructureMoveInput> Districts;
    public List<DistrictSteelCollectInput> DistrictSteelCollect;
    public int WorkingDistrict;
    /// <summary>
    /// Because this is nullable, null is distinct from a StructureInput whose Id and Pos are both
    /// zero.
    /// </summary>
    public StructureInput? NewStructure;
    public uint? LevelUpId;
    public int? Destructible;
}

public struct StructureMoveInput
{
    public int District;
    public List<StructureInput> Moves;
}

public struct StructureInput
{
    public uint Id;
    public uint Pos;
}

public struct MovedUnitInput
{
    public int Index;
    public int NewIndex;
    public long UnitBitField;
}

public struct DistrictSteelCollectInput
{
    public int District;
    public List<SteelCollect> SteelCollects;
}

public struct SteelCollect
{
    public uint Id;
    public List<int> TimeCollected;
}
