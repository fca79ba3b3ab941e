/// <summary>
/// Tells a long-running coroutine when to give the frame back.
/// </summary>
public abstract class YieldPolicy
{
	/// <summary>True when the caller should yield now.</summary>
	public abstract bool ShouldYield();
}
