/*
 * A delegate receiving response text and an integer millisecond count.
 */
namespace omniata
{
    public delegate void SuccessHandler(string text, int ms);
}
