/*
 * Packs small integer fields into int or long bit fields and reads them back, and turns a list of
 * bit indices into a 64-bit mask.
 */
using UnityEngine;

public static class BitwiseHelpers
{
    public static void ConvertIndexListToBitField(int[] indices, out long bitField)
    {
        bitField = 0;
        int sizeOfLongInBits = 8 * sizeof(long);
        foreach (int index in indices)
        {
            // The mask takes the index modulo 64, so 65 sets bit 1, and a repeated index sets the
            // same bit again.
            bitField = bitField | (1L << (index & (sizeOfLongInBits - 1)));
        }
    }

    public static int GetBitPackValueInBitRange(int bitPack, int offset, int size)
    {
        // Example: bitPack 0b1101_0000 with offset 4 and size 3 shifts to 0b1101, and the mask
        // 0b111 leaves 0b101, which is 5.
        int endMask = ((1 << size) - 1);
        return ((bitPack >> offset) & endMask);
    }
    public static long GetBitPackValueInBitRange(long bitPack, int offset, int size)
    {
        long endMask = ((1L << size) - 1);
        return ((bitPack >> offset) & endMask);
    }
    public static int SetBitPackValueInBitRange(int bitPack, int offset, int size, int value)
    {
        int bitMask = ~(((1 << size) - 1) << offset);
        // value is not masked, so it must fit in size bits; larger values overwrite neighbouring
        // fields.
        bitPack = (bitPack & bitMask) | (value << offset);
        return bitPack;
    }
    public static long SetBitPackValueInBitRange(long bitPack, int offset, int size, int value)
    {
        long bitMask = ~(((1L << size) - 1) << offset);
        // value is widened to long before the shift, so offsets of 32 and above reach the upper
        // half.
        bitPack = (bitPack & bitMask) | ((long)value << offset);
        return bitPack;
    }
}
