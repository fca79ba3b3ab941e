/*
 * A policy contract that returns an EventAction for a queue element after it is tracked, after a
 * send fails, or after it is loaded.
 */
namespace Zaltebex
{
    public interface EventPolicy
    {
        EventAction AfterTrack(QueueElement a_queueElement);

        EventAction AfterSendFail(QueueElement a_queueElement);

        EventAction AfterLoad(QueueElement a_queueElement);
    }
}
