/*
 * Levels run from ExtraLow at 0 up to Provable at 5, so comparing their integer values follows the
 * declared order.
 */
namespace VGMono.Math.Prime
{
    public enum ConfidenceFactor
    {
        ExtraLow = 0,
        Low,
        Medium,
        High,
        ExtraHigh,
        Provable
    }
}
