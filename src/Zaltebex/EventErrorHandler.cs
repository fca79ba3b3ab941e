/*
 * A delegate receiving an error message and an integer millisecond count.
 */
namespace Zaltebex
{
    public delegate void ErrorHandler(string a_Message, int a_Ms);
}
