/*
 * Three queued-event outcomes, with SEND at zero as the default value.
 */
namespace Zaltebex
{
    public enum EventAction
    {
        SEND,
        STORE,
        DISCARD,
    }
}
