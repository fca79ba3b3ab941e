/*
 * Builds one progress entry per challenge of the game data, in daily, weekly and all-time arrays,
 * numbering them with one running server index across the three. SetDeadlines stores the daily and
 * weekly deadlines and their interval lengths, and ResetChallengesIfDeadlinePassed uses both, so
 * SetDeadlines must run before it. When a deadline has passed, that category's progress is cleared
 * and its deadline moves forward.
 */
using System;

/// <summary>
/// The player's progress on every challenge of the game data, by category. Server indices run over
/// the daily, then the weekly, then the all-time challenges. All-time challenges have no deadline.
/// </summary>
public class ChallengeProgressTable
{
	public ChallengeProgress[]	m_Daily;
	public ChallengeProgress[]	m_Weekly;
	public ChallengeProgress[]	m_AllTime;

	/// <summary>
	/// Deadlines in epoch seconds (UTC).
	/// </summary>
	public int					m_DailyDeadlineUTC;
	public int					m_WeeklyDeadlineUTC;

	private int					m_DailyIntervalSeconds;
	private int					m_WeeklyIntervalSeconds;

	public ChallengeProgressTable(GameData.ChallengeTable a_Table)
	{
		// The index is passed by ref so numbering continues across categories: with 3 daily and 2
		// weekly challenges, daily get 0 to 2, weekly 3 and 4, and all-time start at 5.
		int serverIndex = 0;
		m_Daily		= CreateProgress(a_Table != null ? a_Table.m_Daily : null, ref serverIndex);
		m_Weekly	= CreateProgress(a_Table != null ? a_Table.m_Weekly : null, ref serverIndex);
		m_AllTime	= CreateProgress(a_Table != null ? a_Table.m_AllTime : null, ref serverIndex);
	}

	private static ChallengeProgress[] CreateProgress(GameData.ChallengeDefinition[] a_Definitions, ref int a_ServerIndex)
	{
		// A missing category becomes an empty array, so NumChallenges and the lookups below need
		// no null checks.
		if (a_Definitions == null)
		{
			return new ChallengeProgress[0];
		}
		ChallengeProgress[] progress = new ChallengeProgress[a_Definitions.Length];
		for (int i = 0; i < a_Definitions.Length; i++)
		{
			progress[i] = new ChallengeProgress(a_ServerIndex++, a_Definitions[i]);
		}
		return progress;
	}

	public int NumChallenges
	{
		get { return m_Daily.Length + m_Weekly.Length + m_AllTime.Length; }
	}

	public void SetDeadlines(int a_DailyDeadlineUTC, int a_WeeklyDeadlineUTC, int a_DailyIntervalSeconds, int a_WeeklyIntervalSeconds)
	{
		m_DailyDeadlineUTC		= a_DailyDeadlineUTC;
		m_WeeklyDeadlineUTC		= a_WeeklyDeadlineUTC;
		m_DailyIntervalSeconds	= a_DailyIntervalSeconds;
		m_WeeklyIntervalSeconds	= a_WeeklyIntervalSeconds;
	}

	/// <summary>
	/// Null when no challenge has that index.
	/// </summary>
	public ChallengeProgress GetByServerIndex(int a_ServerIndex)
	{
		// Subtracts each category's length until the index fits: with 3 daily and 2 weekly, index
		// 4 becomes 1 and returns m_Weekly[1]. A negative index stays negative and ends in null.
		foreach (ChallengeProgress[] category in new ChallengeProgress[][] { m_Daily, m_Weekly, m_AllTime })
		{
			if (a_ServerIndex >= 0 && a_ServerIndex < category.Length)
			{
				return category[a_ServerIndex];
			}
			a_ServerIndex -= category.Length;
		}
		return null;
	}

	public EChallengeCategory GetCategory(ChallengeProgress a_Challenge)
	{
		// Anything found in neither the daily nor the weekly array, even a challenge not in this
		// table, is reported as AllTime.
		if (Array.IndexOf(m_Daily, a_Challenge) >= 0)
		{
			return EChallengeCategory.Daily;
		}
		if (Array.IndexOf(m_Weekly, a_Challenge) >= 0)
		{
			return EChallengeCategory.Weekly;
		}
		return EChallengeCategory.AllTime;
	}

	public ChallengeProgress[] GetByCategory(EChallengeCategory a_Category)
	{
		switch (a_Category)
		{
			case EChallengeCategory.Daily:
				return m_Daily;
			case EChallengeCategory.Weekly:
				return m_Weekly;
			default:
				return m_AllTime;
		}
	}

	/// <summary>
	/// Null for a category without a deadline.
	/// </summary>
	public int? GetDeadlineUTCForCategory(EChallengeCategory a_Category)
	{
		switch (a_Category)
		{
			case EChallengeCategory.Daily:
				return m_DailyDeadlineUTC;
			case EChallengeCategory.Weekly:
				return m_WeeklyDeadlineUTC;
			default:
				return null;
		}
	}

	public bool HasDeadlinePassed(EChallengeCategory a_Category, int a_NowUTC)
	{
		int? deadline = GetDeadlineUTCForCategory(a_Category);
		// Reaching the deadline second itself already counts as passed.
		return deadline.HasValue && a_NowUTC >= deadline.Value;
	}

	/// <summary>
	/// Starts a new period for each category whose deadline has passed: its progress is reset and its
	/// deadline moves on by whole intervals past now.
	/// </summary>
	public void ResetChallengesIfDeadlinePassed(int a_NowUTC)
	{
		if (HasDeadlinePassed(EChallengeCategory.Daily, a_NowUTC))
		{
			ResetChallengeProgress(EChallengeCategory.Daily);
			m_DailyDeadlineUTC = NextDeadline(m_DailyDeadlineUTC, m_DailyIntervalSeconds, a_NowUTC);
		}
		if (HasDeadlinePassed(EChallengeCategory.Weekly, a_NowUTC))
		{
			ResetChallengeProgress(EChallengeCategory.Weekly);
			m_WeeklyDeadlineUTC = NextDeadline(m_WeeklyDeadlineUTC, m_WeeklyIntervalSeconds, a_NowUTC);
		}
	}

	private static int NextDeadline(int a_Deadline, int a_IntervalSeconds, int a_NowUTC)
	{
		// Skips every missed period and lands on the first deadline after now: a deadline of 1000,
		// an interval of 100 and now 1250 give 250 / 100 + 1 = 3 periods, so the result is 1300.
		// Now equal to 1000 gives 1100.
		int periods = (a_NowUTC - a_Deadline) / a_IntervalSeconds + 1;
		return a_Deadline + periods * a_IntervalSeconds;
	}

	public void ResetChallengeProgress(EChallengeCategory a_Category)
	{
		foreach (ChallengeProgress challenge in GetByCategory(a_Category))
		{
			challenge.m_CurrentCompleted	= 0;
			challenge.m_UnclaimedReward		= false;
			challenge.SetCurrentAsPrevious();
		}
	}

	public bool HasAnyUnclaimedChallengeReward(EChallengeCategory a_Category)
	{
		return ChallengeUtils.HasAnyUnclaimedChallengeReward(GetByCategory(a_Category));
	}
}
