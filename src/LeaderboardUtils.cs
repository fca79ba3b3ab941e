/*
 * Adds one to a Game Center leaderboard score, and only does so when
 * GameCenterManager.UseGameCenter is set. It loads the local user's current score, then reports
 * that value plus one. Each increment runs as a coroutine on the shared CoroutineExecutor. A
 * static flag allows only one load-and-report cycle at a time, so two quick increments each read
 * the score the other has already reported.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class LeaderboardUtils
{
	private const string RAID_WINS_ID = "Raid_Wins";
	private const string TOTAL_ATTACKS_ID = "Total_Attacks";

	private static bool s_IsIncrementingLeaderboard = false;

	public static void IncrementRaidWins()
	{
		if (GameCenterManager.UseGameCenter)
		{
			CoroutineExecutor.Get().StartCoroutine(IncrementLeaderboard(RAID_WINS_ID));
		}
	}

	public static void IncrementTotalAttacks()
	{
		if (GameCenterManager.UseGameCenter)
		{
			CoroutineExecutor.Get().StartCoroutine(IncrementLeaderboard(TOTAL_ATTACKS_ID));
		}
	}

	public static void ShowLeaderboard()
	{
		if (GameCenterManager.UseGameCenter)
		{
			Social.ShowLeaderboardUI();
		}
	}

	private static IEnumerator IncrementLeaderboard(string leaderboardID)
	{
		// Waits a frame at a time while another increment is in flight. Both callbacks clear the
		// flag, on a failed load and after any report, so later increments do not wait forever.
		while (s_IsIncrementingLeaderboard)
		{
			yield return null;
		}
		s_IsIncrementingLeaderboard = true;

		ILeaderboard leaderboard = Social.CreateLeaderboard();
		leaderboard.id = leaderboardID;

		leaderboard.LoadScores(delegate(bool a_LoadSuccess)
		{
			if (a_LoadSuccess)
			{
				long valueToReport = leaderboard.localUserScore.value;

				Social.ReportScore(valueToReport + 1, leaderboard.id, delegate(bool a_Success)
				{
					// If fails, there is nothing we can do yet

					s_IsIncrementingLeaderboard = false;
				});
			}
			else
			{
				s_IsIncrementingLeaderboard = false;
			}
		});
	}

}
