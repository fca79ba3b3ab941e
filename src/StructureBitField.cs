/*
 * Packs a structure's index, type and level into one uint. The helpers receive offset and width
 * pairs: index at offset 0 with 8 bits, type at 8 with 4 bits, and level at 12 (8 + 4) with 6
 * bits. The three fields sit next to each other below bit 18.
 */
using UnityEngine;

public static class StructureBitField
{
    private const int BitSizeLevel = 6;
    private const int BitSizeType = 4;
    private const int BitSizeIndex = 8;

    private const int BitOffsetType = 8;
    /// <summary>
    /// The level offset is derived from the type field, so it must change whenever BitOffsetType or
    /// BitSizeType changes.
    /// </summary>
    private const int BitOffsetLevel = BitOffsetType + BitSizeType;
    private const int BitOffsetIndex = 0;

    public static int ReadStructureType(uint bitField)
    {
        // Every reader and writer casts the uint to int for BitwiseHelpers, and the writers cast
        // the result back to uint.
        return BitwiseHelpers.GetBitPackValueInBitRange((int)bitField, BitOffsetType, BitSizeType);
    }

    public static uint WriteStructureType(uint bitField, int structureType)
    {
        return (uint)BitwiseHelpers.SetBitPackValueInBitRange((int)bitField, BitOffsetType, BitSizeType, structureType);
    }

    public static int ReadStructureLevel(uint bitField)
    {
        return BitwiseHelpers.GetBitPackValueInBitRange((int)bitField, BitOffsetLevel, BitSizeLevel);
    }

    public static uint WriteStructureLevel(uint bitField, int structureLevel)
    {
        return (uint)BitwiseHelpers.SetBitPackValueInBitRange((int)bitField, BitOffsetLevel, BitSizeLevel, structureLevel);
    }

    public static int ReadStructureIndex(uint bitField)
    {
        return BitwiseHelpers.GetBitPackValueInBitRange((int)bitField, BitOffsetIndex, BitSizeIndex);
    }

    public static uint WriteStructureIndex(uint bitField, int structureIndex)
    {
        return (uint)BitwiseHelpers.SetBitPackValueInBitRange((int)bitField, BitOffsetIndex, BitSizeIndex, structureIndex);
    }

    public static uint CreateBitField(int structureType, int structureLevel)
    {
        // The index field stays zero and is written separately with WriteStructureIndex. Example:
        // type 3 and level 5 put 3 at offset 8 and 5 at offset 12.
        uint bitField = 0;
        bitField = WriteStructureType(bitField, structureType);
        bitField = WriteStructureLevel(bitField, structureLevel);
        return bitField;
    }
}
