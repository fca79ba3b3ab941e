/*
 * A single-method contract reporting whether the network can be reached.
 */
namespace Zaltebex
{
    public interface Reachability
    {
        bool Reachable();
    }
}
