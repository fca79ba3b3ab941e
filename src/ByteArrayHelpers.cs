/*
 * Compares two byte arrays by content.
 */
using System.Security.Cryptography;

public static class ByteArrayHelpers
{
    public static bool Equals(byte[] first, byte[] second)
    {
        // The same reference, including both null, counts as equal; exactly one null is unequal;
        // then lengths and each byte are compared, stopping at the first difference.
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        if (first.Length != second.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }
        return true;
    }
}
