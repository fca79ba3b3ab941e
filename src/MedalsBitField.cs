/*
 * Packs one medal per mission into a long. The offset passed for mission n is (n - 1) * 2 with a
 * width of 2, so mission 1 starts at offset 0 and mission 3 at offset 4.
 */
using UnityEngine;

public static class MedalsBitField
{
    private const int BitSizeMedal = 2;

    public static EMedalType ReadMedalType(long bitField, int missionId)
    {
        int bitPackValueInBitRange = (int)BitwiseHelpers.GetBitPackValueInBitRange(bitField, (missionId - 1) * BitSizeMedal, BitSizeMedal);
        return (EMedalType)bitPackValueInBitRange;
    }

    public static long WriteMedalType(long bitField, int missionId, EMedalType medal)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(bitField, (missionId - 1) * BitSizeMedal, BitSizeMedal, (int)medal);
    }
}
