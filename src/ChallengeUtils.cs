using System.Collections.Generic;

/// <summary>
/// Helpers over challenge progress lists.
/// </summary>
public static class ChallengeUtils
{
	/// <summary>
	/// Either list may be null; the result is null only when both are.
	/// </summary>
	public static List<ChallengeProgress> MergeChallengeLists(List<ChallengeProgress> a_First, List<ChallengeProgress> a_Second)
	{
		if (a_First == null || a_Second == null)
		{
			return a_First ?? a_Second;
		}
		List<ChallengeProgress> merged = new List<ChallengeProgress>(a_First);
		foreach (ChallengeProgress challenge in a_Second)
		{
			if (!merged.Contains(challenge))
			{
				merged.Add(challenge);
			}
		}
		return merged;
	}

	public static bool HasAnyUnclaimedChallengeReward(ChallengeProgress[] a_Challenges)
	{
		foreach (ChallengeProgress challenge in a_Challenges)
		{
			if (challenge.HasUnclaimedReward)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when collecting this steel reaches the goal of a credit-collecting challenge that is not
	/// complete yet.
	/// </summary>
	public static bool WillSteelCollectionTriggerChallengeCompletion(ChallengeProgressTable a_Table, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_Collections)
	{
		int collected = 0;
		foreach (List<SteelGenerator.SteelCollection> collections in a_Collections.Values)
		{
			foreach (SteelGenerator.SteelCollection collection in collections)
			{
				collected += collection.SteelCollected;
			}
		}
		if (collected <= 0)
		{
			return false;
		}
		foreach (ChallengeProgress challenge in AllOpen(a_Table))
		{
			if (challenge.m_Definition.m_Type == GameData.EChallengeType.CollectXCredits &&
			    challenge.m_CurrentCompleted + collected >= challenge.m_Definition.m_Goal)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when the units now placed in the base reach the goal of a "set X units of level N"
	/// challenge that is not complete yet.
	/// </summary>
	public static bool WillUnitMovesTriggerChallengeCompletion(ChallengeProgressTable a_Table, PlayerData a_PlayerData)
	{
		foreach (ChallengeProgress challenge in AllOpen(a_Table))
		{
			int minimumLevel;
			if (!GameData.MinimumUnitLevelPerChallengeType.TryGetValue(challenge.m_Definition.m_Type, out minimumLevel))
			{
				continue;
			}
			int placed = 0;
			foreach (AvailableUnit unit in a_PlayerData.m_AvailableUnits)
			{
				if (unit != null && BaseEditorFunctions.IsDistrictSlot(unit.m_SlotID) && unit.Level >= minimumLevel)
				{
					placed++;
				}
			}
			if (placed >= challenge.m_Definition.m_Goal)
			{
				return true;
			}
		}
		return false;
	}

	private static IEnumerable<ChallengeProgress> AllOpen(ChallengeProgressTable a_Table)
	{
		foreach (ChallengeProgress[] category in new ChallengeProgress[][] { a_Table.m_Daily, a_Table.m_Weekly, a_Table.m_AllTime })
		{
			foreach (ChallengeProgress challenge in category)
			{
				if (!challenge.IsCompleted && !challenge.HasUnclaimedReward)
				{
					yield return challenge;
				}
			}
		}
	}
}
