/*
 * Tracks one challenge's completion count and unclaimed-reward flag as a current snapshot and a
 * previous snapshot, so callers can compare them. Counts are checked against the definition's goal
 * to derive a status. SetCurrentAsPrevious copies current into previous, so both statuses match
 * until the current fields change again.
 */
using static GameData;

public class ChallengeProgress
{
	public readonly int					m_ServerIndex;
	public readonly ChallengeDefinition	m_Definition;
	public int							m_PreviousCompleted;
	public int							m_CurrentCompleted;
	public bool	 						m_PreviousUnclaimedReward;
	public bool	 						m_UnclaimedReward;

	public ChallengeProgress(int a_ServerIndex, ChallengeDefinition a_Definition)
	{
		m_ServerIndex				= a_ServerIndex;
		m_Definition				= a_Definition;
		m_PreviousCompleted			= 0;
		m_CurrentCompleted			= 0;
		m_PreviousUnclaimedReward	= false;
		m_UnclaimedReward			= false;
	}

	public void SetCurrentAsPrevious()
	{
		m_PreviousCompleted			= m_CurrentCompleted;
		m_PreviousUnclaimedReward	= m_UnclaimedReward;
	}


	public bool							WasCompleted
	{
		get
		{
			return
			(
				m_PreviousCompleted >= m_Definition.m_Goal
			);
		}
	}

	public bool							IsCompleted
	{
		get
		{
			return
			(
				m_CurrentCompleted >= m_Definition.m_Goal
			);
		}
	}

	public bool							HadUnclaimedReward
	{
		get
		{
			return m_PreviousUnclaimedReward;
		}
	}

	public bool							HasUnclaimedReward
	{
		get
		{
			return m_UnclaimedReward;
		}
	}

	public EChallengeStatus				Status
	{
		get
		{
			EChallengeStatus			rValue = EChallengeStatus.NotCompleted;

			// An unclaimed reward is checked before the count, so it yields Completed even when
			// the count is below the goal.
			if (HasUnclaimedReward)
			{
				rValue = EChallengeStatus.Completed;
			}
			else if (IsCompleted)
			{
				// Reaching the goal with no reward left unclaimed is read as Claimed; for example,
				// goal 5, count 7 and flag false give Claimed.
				rValue = EChallengeStatus.Claimed;
			}
			else
			{
				rValue = EChallengeStatus.NotCompleted;
			}
			return rValue;
		}
	}

	public EChallengeStatus				PreviousStatus
	{
		get
		{
			EChallengeStatus			rValue = EChallengeStatus.NotCompleted;

			if (HadUnclaimedReward)
			{
				rValue = EChallengeStatus.Completed;
			}
			else if (WasCompleted)
			{
				rValue = EChallengeStatus.Claimed;
			}
			else
			{
				rValue = EChallengeStatus.NotCompleted;
			}
			return rValue;
		}
	}
}
