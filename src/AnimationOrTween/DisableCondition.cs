/*
 * Uses the same -1, 0 and 1 values as Direction, with DoNotDisable at zero.
 */
namespace AnimationOrTween
{
    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }
}
