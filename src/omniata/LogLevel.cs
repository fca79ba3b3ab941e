/*
 * Ordered severity levels, from DEBUG at 0 up to FATAL at 4.
 */
namespace omniata
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL
    }
}
