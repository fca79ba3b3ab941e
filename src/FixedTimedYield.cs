/// <summary>
/// Yields once a fixed budget of real time has been used up.
/// </summary>
public sealed class FixedTimedYield : YieldPolicy
{
	private readonly float m_BudgetSeconds;
	private readonly bool m_RestartAfterYield;
	private float m_BudgetStart;

	/// <summary>
	/// a_RestartAfterYield: each yield starts a new budget; otherwise the budget is counted from
	/// construction and, once spent, every call yields.
	/// </summary>
	public FixedTimedYield(float a_BudgetSeconds, bool a_RestartAfterYield)
	{
		m_BudgetSeconds = a_BudgetSeconds;
		m_RestartAfterYield = a_RestartAfterYield;
		m_BudgetStart = VGTime.realtimeSinceStartup;
	}

	public override bool ShouldYield()
	{
		float now = VGTime.realtimeSinceStartup;
		if (now - m_BudgetStart < m_BudgetSeconds)
		{
			return false;
		}
		if (m_RestartAfterYield)
		{
			m_BudgetStart = now;
		}
		return true;
	}
}
