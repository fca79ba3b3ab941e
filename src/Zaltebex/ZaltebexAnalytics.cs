/*
 * A delegate receiving response text and an integer millisecond count.
 */
namespace Zaltebex
{
    public delegate void SuccessHandler(string a_Text, int a_Ms);
}
