namespace omniata
{
    public interface Reachability
    {
        /// <summary>
        /// A separate interface, so a Zaltebex.Reachability implementation does not satisfy it.
        /// </summary>
        bool Reachable();
    }
}
