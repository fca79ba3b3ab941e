/*
 * Holds two enable behaviours, with DoNothing as the zero default value.
 */
namespace AnimationOrTween
{
    public enum EnableCondition
    {
        DoNothing = 0,
        EnableThenPlay = 1,
    }
}
