/*
 * Tests the debug cheats on a player logged in offline, and the frame-time log file. Run makes
 * each callback-style cheat block by ticking the engine until the cheat calls back. The cheat test
 * checks currency and rank both in memory and in the saved Player.xml, then fills and resets the
 * challenges. The tracker test starts tracking, ticks ten frames, stops twice, and reads the
 * written file.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The debug cheats (Player.DebugAddCredits/Coins/Rank, DebugResetAllChallenges/DebugCompleteAllChallenges) on
/// the offline server, and PerformanceTracker's PerformanceTracking.txt.
/// </summary>
public class DebugTests : UiTestBase
{
	/// <summary>
	/// Fails the test through RunUntil if the cheat never calls its callback within the frame limit
	/// (600 by default).
	/// </summary>
	private static void Run(Action<Action> a_Cheat)
	{
		bool done = false;
		a_Cheat(() => done = true);
		RunUntil(() => done);
	}

	[Fact]
	public void CheatsAddCurrencyAndRankAndFillOrResetChallenges()
	{
		Player player = LogInOffline();
		// Taken before any cheat, so the checks below compare changes rather than absolute values.
		int coins = player.Coins;
		int rank = player.Rank;

		// Credits stop at the cap.
		Run(a_Done => player.DebugAddCredits(player.MaxCredits, a_Done));
		Assert.Equal(player.MaxCredits, player.Credits);
		Run(a_Done => player.DebugAddCoins(25, a_Done));
		Assert.Equal(coins + 25, player.Coins);
		Run(a_Done => player.DebugAddRank(2, a_Done));
		Assert.Equal(rank + 2, player.Rank);
		string save = File.ReadAllText(Path.Combine(m_DataPath, "Player.xml"));
		Assert.Contains("<Coins>" + (coins + 25) + "</Coins>", save);
		Assert.Contains("<Rank>" + (rank + 2) + "</Rank>", save);

		Run(a_Done => player.DebugCompleteAllChallenges(a_Done));
		// The reset check further down reads this same object, so the reset must change it in
		// place.
		ChallengeProgress daily = player.Challenges.GetByCategory(EChallengeCategory.Daily)[0];
		Assert.Equal(daily.m_Definition.m_Goal, daily.m_CurrentCompleted);
		Assert.True(player.HasUnclaimedChallengeRewardsInCategory(EChallengeCategory.Daily));
		Run(a_Done => player.DebugResetAllChallenges(a_Done));
		Assert.Equal(0, daily.m_CurrentCompleted);
		Assert.False(player.HasUnclaimedChallengeRewards);
	}

	[Fact]
	public void PerformanceTrackerLogsFrameTimes()
	{
		Camera camera = Add<Camera>("Main Camera");
		camera.gameObject.tag = "MainCamera";
		// This position is what the file's last line is expected to contain.
		camera.transform.position = new Vector3(1f, 2f, 3f);
		PerformanceTracker.Start("Raid");
		for (int i = 0; i < 10; i++)
		{
			Engine.Tick();
		}
		PerformanceTracker.Stop();
		// A stop without a start writes nothing more.
		PerformanceTracker.Stop();

		string[] lines = File.ReadAllLines(Path.Combine(m_DataPath, "PerformanceTracking.txt"));
		Assert.Equal(5, lines.Length);
		Assert.Equal("Raid", lines[1]);
		Assert.StartsWith("Average time delta: " + (1f / 30f), lines[2]);
		Assert.Contains(camera.transform.position.ToString(), lines[4]);
	}
}
