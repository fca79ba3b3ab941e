/*
 * Returns an EventAction for a queue element after it is tracked, after a send fails, or after it
 * is loaded.
 */
namespace omniata
{
    public interface EventPolicy
    {
        EventAction AfterTrack(QueueElement queueElement);
        EventAction AfterSendFail(QueueElement queueElement);
        EventAction AfterLoad(QueueElement queueElement);
    }
}
