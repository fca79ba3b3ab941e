using System.Collections.Generic;
using Xunit;

/// <summary>
/// Challenge progress on the shipped Challenges table (server updates, deadlines, server indices, the
/// predicates BaseEditor asks) and claiming rewards on the offline server.
/// </summary>
public class ChallengeTests : GameTestBase
{
	/// <summary>
	/// The offline server never sends ChallengeUpdates; this one answers Rename with the updates a server would send, so
	/// Player.ProcessChallengeUpdates runs as in every server callback.
	/// </summary>
	private sealed class UpdatingServer : LocalServerAPI
	{
		public ChallengeUpdates m_Next;

		public UpdatingServer()
		{
			m_ServerAPI = this;
		}

		public override void Rename(string a_Name, System.Action<ChallengeUpdates> a_Success, System.Action<ServerAPI.EErrorCode> a_Failure)
		{
			a_Success(m_Next);
		}
	}

	private static ChallengeUpdates Updates(ChallengeProgressTable a_Table, int[] a_Unclaimed, params int[] a_IndexProgress)
	{
		ChallengeUpdates updates = new ChallengeUpdates { DR = a_Table.m_DailyDeadlineUTC, WR = a_Table.m_WeeklyDeadlineUTC, U = a_Unclaimed };
		List<ChallengeProgressUpdate> progress = new List<ChallengeProgressUpdate>();
		for (int i = 0; i < a_IndexProgress.Length; i += 2)
		{
			progress.Add(new ChallengeProgressUpdate { I = a_IndexProgress[i], P = a_IndexProgress[i + 1] });
		}
		updates.P = progress.ToArray();
		return updates;
	}

	private static List<ChallengeProgress> Rename(Player a_Player)
	{
		List<ChallengeProgress> completed = null;
		bool done = false;
		a_Player.Rename("Name", a_Completed => { completed = a_Completed; done = true; }, null);
		Assert.True(done);
		return completed;
	}

	[Fact]
	public void ServerUpdatesSetProgressAndFlagsAndReportNewlyCompletedChallengesOnce()
	{
		Player player = LogInOffline();
		ChallengeProgressTable table = player.Challenges;
		ChallengeProgress daily = table.m_Daily[0], weekly = table.m_Weekly[0];
		List<bool> anyUnclaimed = new List<bool>();
		player.OnUnclaimedChallengeRewardsStatusChanged += anyUnclaimed.Add;
		UpdatingServer server = new UpdatingServer();

		// Progress past the goal is clamped; the unclaimed one is reported as newly completed.
		server.m_Next = Updates(table, new[] { daily.m_ServerIndex }, daily.m_ServerIndex, daily.m_Definition.m_Goal + 5, weekly.m_ServerIndex, 1);
		Assert.Equal(new[] { daily }, Rename(player));
		Assert.Equal(daily.m_Definition.m_Goal, daily.m_CurrentCompleted);
		Assert.Equal(1, weekly.m_CurrentCompleted);
		Assert.Equal(EChallengeStatus.Completed, daily.Status);
		Assert.True(player.HasUnclaimedChallengeRewardsInCategory(EChallengeCategory.Daily));
		Assert.False(player.HasUnclaimedChallengeRewardsInCategory(EChallengeCategory.Weekly));
		Assert.Equal(new[] { true }, anyUnclaimed);

		// The same update again reports nothing and raises no event; unknown indices are ignored.
		server.m_Next = Updates(table, new[] { daily.m_ServerIndex, 999 }, daily.m_ServerIndex, daily.m_Definition.m_Goal, 999, 1);
		Assert.Null(Rename(player));
		Assert.Single(anyUnclaimed);

		// A new daily deadline starts a new period: the daily progress and flags are wiped, the weekly kept.
		server.m_Next = Updates(table, new int[0]);
		server.m_Next.DR += 600;
		Rename(player);
		Assert.Equal(0, daily.m_CurrentCompleted);
		Assert.Equal(EChallengeStatus.NotCompleted, daily.Status);
		Assert.Equal(1, weekly.m_CurrentCompleted);
		Assert.Equal(new[] { true, false }, anyUnclaimed);
	}

	[Fact]
	public void DeadlinesResetTheirCategoryAndMoveOnByWholeIntervalsPastNow()
	{
		Player player = LogInOffline();
		ChallengeProgressTable table = player.Challenges;
		int now = (int)player.NowUTC.ToEpochTime();
		// The offline login sets the deadlines 10 and 30 minutes ahead, with those intervals.
		Assert.InRange(table.m_DailyDeadlineUTC - now, 595, 605);
		int daily = table.m_DailyDeadlineUTC, weekly = table.m_WeeklyDeadlineUTC;
		foreach (ChallengeProgress[] category in new[] { table.m_Daily, table.m_Weekly, table.m_AllTime })
		{
			category[0].m_CurrentCompleted = 1;
			category[0].m_UnclaimedReward = true;
		}

		table.ResetChallengesIfDeadlinePassed(daily - 1);
		Assert.Equal(1, table.m_Daily[0].m_CurrentCompleted);

		// 1.5 daily intervals past the daily deadline, before the weekly one.
		table.ResetChallengesIfDeadlinePassed(daily + 900);
		Assert.Equal(daily + 1200, table.m_DailyDeadlineUTC);
		Assert.Equal(0, table.m_Daily[0].m_CurrentCompleted);
		Assert.False(table.m_Daily[0].HasUnclaimedReward);
		Assert.Equal(EChallengeStatus.NotCompleted, table.m_Daily[0].PreviousStatus);
		Assert.Equal(weekly, table.m_WeeklyDeadlineUTC);
		Assert.True(table.HasAnyUnclaimedChallengeReward(EChallengeCategory.Weekly));

		// The all-time challenges have no deadline and never reset.
		table.ResetChallengesIfDeadlinePassed(weekly);
		Assert.Equal(weekly + 1800, table.m_WeeklyDeadlineUTC);
		Assert.Equal(0, table.m_Weekly[0].m_CurrentCompleted);
		Assert.Null(table.GetDeadlineUTCForCategory(EChallengeCategory.AllTime));
		Assert.Equal(1, table.m_AllTime[0].m_CurrentCompleted);

		// Server indices run over daily, then weekly, then all-time.
		Assert.Same(table.m_Weekly[0], table.GetByServerIndex(table.m_Daily.Length));
		Assert.Same(table.m_AllTime[table.m_AllTime.Length - 1], table.GetByServerIndex(table.NumChallenges - 1));
		Assert.Null(table.GetByServerIndex(table.NumChallenges));
		Assert.Null(table.GetByServerIndex(-1));
		Assert.Equal(EChallengeCategory.Weekly, table.GetCategory(table.GetByServerIndex(table.m_Daily.Length)));
	}

	[Fact]
	public void LocalChangesTriggerACompletionOnlyWhenTheyReachAnOpenGoal()
	{
		Player player = LogInOffline();
		ChallengeProgressTable table = player.Challenges;
		ChallengeProgress collect = System.Array.Find(table.m_Daily, a_C => a_C.m_Definition.m_Type == GameData.EChallengeType.CollectXCredits);
		ChallengeProgress placeUnits = System.Array.Find(table.m_AllTime, a_C => a_C.m_Definition.m_Type == GameData.EChallengeType.SetXLev5Units);
		Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> collections = new Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>>();
		collections[new SteelGeneratorID(0, 1)] = new List<SteelGenerator.SteelCollection> { new SteelGenerator.SteelCollection(collect.m_Definition.m_Goal - 10, System.DateTime.UtcNow) };

		Assert.False(ChallengeUtils.WillSteelCollectionTriggerChallengeCompletion(table, collections));
		collections[new SteelGeneratorID(1, 1)] = new List<SteelGenerator.SteelCollection> { new SteelGenerator.SteelCollection(10, System.DateTime.UtcNow) };
		Assert.True(ChallengeUtils.WillSteelCollectionTriggerChallengeCompletion(table, collections));
		collect.m_UnclaimedReward = true;
		Assert.False(ChallengeUtils.WillSteelCollectionTriggerChallengeCompletion(table, collections));

		// The squad's level-1 units sit in district slots: they count once they reach the challenge's level.
		Assert.False(ChallengeUtils.WillUnitMovesTriggerChallengeCompletion(table, player.Data));
		List<AvailableUnit> placed = new List<AvailableUnit>();
		for (int i = 0; i < player.Data.m_AvailableUnits.Length; i++)
		{
			AvailableUnit unit = player.Data.m_AvailableUnits[i];
			if (unit != null && BaseEditorFunctions.IsDistrictSlot(unit.m_SlotID))
			{
				player.Data.m_AvailableUnits[i] = AvailableUnit.CreateWithLevel(unit.m_UnitDefinition, 5, unit.m_SlotID);
				placed.Add(player.Data.m_AvailableUnits[i]);
			}
		}
		Assert.Equal(placeUnits.m_Definition.m_Goal, placed.Count);
		Assert.True(ChallengeUtils.WillUnitMovesTriggerChallengeCompletion(table, player.Data));
		placeUnits.m_CurrentCompleted = placeUnits.m_Definition.m_Goal;
		Assert.False(ChallengeUtils.WillUnitMovesTriggerChallengeCompletion(table, player.Data));
	}

	[Fact]
	public void ClaimingTwoChallengesOfflineGivesXpAndAUnitAndClearsTheirFlags()
	{
		Player player = LogInOffline();
		ChallengeProgress first = player.Challenges.m_Daily[0], second = player.Challenges.m_Weekly[0];
		foreach (ChallengeProgress challenge in new[] { first, second })
		{
			challenge.m_CurrentCompleted = challenge.m_Definition.m_Goal;
			challenge.m_UnclaimedReward = true;
		}
		int units = System.Array.FindAll(player.Data.m_AvailableUnits, a_Unit => a_Unit != null).Length;
		int[] indices = { first.m_ServerIndex, second.m_ServerIndex };
		List<ItemContent> rewards = null;
		RankUpData rankUp = null;
		List<EChallengeCategory> updated = null;

		player.ClaimChallengeRewards(indices, (a_Rewards, a_RankUp, a_Processed, a_Categories, a_Completed) =>
		{
			rewards = a_Rewards;
			rankUp = a_RankUp;
			updated = a_Categories;
			Assert.Equal(indices, a_Processed);
		});
		RunUntil(() => rewards != null);

		// The offline server gives 500 XP for the first claim and a unit for the second.
		Assert.Equal(500, Assert.IsType<ItemContent_Xp>(rewards[0]).Amount);
		Assert.IsType<ItemContent_Unit>(rewards[1]);
		Assert.Equal(units + 1, System.Array.FindAll(player.Data.m_AvailableUnits, a_Unit => a_Unit != null).Length);
		Assert.True(rankUp.NewRank > 1);
		Assert.Equal(rankUp.NewRank, player.Rank);
		Assert.Equal(rankUp.NewXP, player.Experience);
		Assert.Equal(EChallengeStatus.Claimed, first.Status);
		Assert.Equal(EChallengeStatus.Claimed, second.Status);
		Assert.Empty(updated);
	}

	[Fact]
	public void PendingCompletedChallengesShowOnePopupEachUntilGoToChallengesEndsTheChain()
	{
		Player player = LogInOffline();
		PopupManager popups = PopupScene.Load();
		ChallengeProgress a = player.Challenges.m_Daily[0], b = player.Challenges.m_Daily[1], c = player.Challenges.m_Daily[2];
		player.AddPendingNewlyCompletedChallenges(new List<ChallengeProgress> { a, b });
		player.AddPendingNewlyCompletedChallenges(new List<ChallengeProgress> { b, c });
		ChallengeProgress chosen = null;
		bool closed = false;

		player.ShowAndClearPendingNewlyCompletedChallenges(a_Challenge => chosen = a_Challenge, () => closed = true);
		// Cancel moves on to the next popup; OK ("go to challenges") ends the chain with that challenge.
		PopupScene.Click(popups.ChallengeCompletePopup, "m_CancelButton");
		Assert.True(popups.ChallengeCompletePopup.IsActive());
		PopupScene.Click(popups.ChallengeCompletePopup, "m_OkButton");
		Assert.Same(b, chosen);
		Assert.False(closed);
		Assert.False(popups.ChallengeCompletePopup.IsActive());

		// The pending list was cleared: the next call only calls the end callback.
		player.ShowAndClearPendingNewlyCompletedChallenges(null, () => closed = true);
		Assert.True(closed);
	}
}
