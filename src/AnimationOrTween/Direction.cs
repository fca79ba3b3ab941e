/*
 * Holds the three tween directions, with Reverse and Forward at -1 and 1 around Toggle at zero.
 */
namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Toggle = 0,
        Forward = 1,
    }
}
