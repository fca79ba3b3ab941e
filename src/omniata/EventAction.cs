namespace omniata
{
    public enum EventAction
    {
        /// <summary>
        /// Distinct from Zaltebex.EventAction; the two convert only by explicit cast.
        /// </summary>
        SEND,
        STORE,
        DISCARD
    }
}
