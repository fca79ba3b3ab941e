/*
 * A delegate that takes a BigInteger and a ConfidenceFactor and returns a bool.
 */
namespace VGMono.Math.Prime
{
    public delegate bool PrimalityTest (BigInteger bi, ConfidenceFactor confidence);
}
