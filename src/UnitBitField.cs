/*
 * Packs a unit's data into one long as four adjacent fields. The unit ID takes 12 bits at offset 0
 * and the unit points 20 bits at offset 12, filling the low 32 bits. The attack offset takes 12
 * bits at offset 32 and the defense offset 20 bits at offset 44, and 44 + 20 = 64 uses every bit
 * of the long.
 */
using UnityEngine;

public static class UnitBitField
{
    /// <summary>
    /// A 12-bit field has room for 4096 distinct values and a 20-bit field for 1048576.
    /// </summary>
    private const int BitSizeUnitId = 12;
    private const int BitSizeUnitPoints = 20;

    private const int BitSizeAttackOffset = 12;
    private const int BitOffsetAttackOffset = 32;

    private const int BitSizeDefenseOffset = 20;
    private const int BitOffsetDefenseOffset = 44;

    private const int BitOffsetUnitId = 0;
    /// <summary>
    /// The points field starts where the 12-bit ID ends, and the attack field starts at 32, right
    /// after the 12 + 20 bits of ID and points.
    /// </summary>
    private const int BitOffsetUnitPoints = 12;
    
    public static int ReadUnitId(long bitField)
    {
        return (int)BitwiseHelpers.GetBitPackValueInBitRange(bitField, BitOffsetUnitId, BitSizeUnitId);
    }

    public static long WriteUnitId(long bitField, int unitId)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(bitField, BitOffsetUnitId, BitSizeUnitId, unitId);
    }

    public static int ReadUnitPoints(long bitField)
    {
        return (int)BitwiseHelpers.GetBitPackValueInBitRange(bitField, BitOffsetUnitPoints, BitSizeUnitPoints);
    }

    public static long WriteUnitPoints(long bitField, int unitPoints)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(bitField, BitOffsetUnitPoints, BitSizeUnitPoints, unitPoints);
    }

    public static int ReadAttackOffset(long bitField)
    {
        return (int)BitwiseHelpers.GetBitPackValueInBitRange(bitField, BitOffsetAttackOffset, BitSizeAttackOffset);
    }

    public static long WriteAttackOffset(long bitField, int unitAttackOffset)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(bitField, BitOffsetAttackOffset, BitSizeAttackOffset, unitAttackOffset);
    }

    public static int ReadDefenseOffset(long bitField)
    {
        return (int)BitwiseHelpers.GetBitPackValueInBitRange(bitField, BitOffsetDefenseOffset, BitSizeDefenseOffset);
    }

    public static long WriteDefenseOffset(long bitField, int unitDefenseOffset)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(bitField, BitOffsetDefenseOffset, BitSizeDefenseOffset, unitDefenseOffset);
    }

    public static long CreateBitField(int unitId, int unitPoints)
    {
        // The two-argument form never writes the upper 32 bits, so the attack and defense offsets
        // stay zero, the same as calling the four-argument form with 0, 0.
        long bitField = 0;
        bitField = WriteUnitId(bitField, unitId);
        bitField = WriteUnitPoints(bitField, unitPoints);
        return bitField;
    }

    public static long CreateBitField(int unitId, int unitPoints, int attackOffset, int defenseOffset)
    {
        // The fields are written in ascending offset order on a zeroed long, so each write fills
        // its own bit range only.
        long bitField = 0;
        bitField = WriteUnitId(bitField, unitId);
        bitField = WriteUnitPoints(bitField, unitPoints);
        bitField = WriteAttackOffset(bitField, attackOffset);
        bitField = WriteDefenseOffset(bitField, defenseOffset);
        return bitField;
    }
}
