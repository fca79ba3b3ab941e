using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Operations of the offline server that change the player (rename, district unlock, challenge claim),
/// run through Player as the screens call them, checked in PlayerData, the server's answer and Player.xml.
/// </summary>
public class LocalServerTests : GameTestBase
{
	[Fact]
	public void RenameUnlockAndClaimChangeThePlayerAndTheSave()
	{
		Player player = LogInOffline();
		// A finished tutorial sends the unlock to the server (while it runs, Player answers it itself).
		player.Data.m_GuidesMask |= Player.EGuides.MainTutorial;
		int coins = player.Coins;
		int units = Array.FindAll(player.Data.m_AvailableUnits, a_Unit => a_Unit != null).Length;

		bool renamed = false;
		player.Rename("Commander", a_Completed => renamed = true, a_Error => Assert.Fail(a_Error.ToString()));
		RunUntil(() => renamed);
		Assert.Equal("Commander", player.Data.m_Name);

		// District 1 gives 200 XP: rank 1 (100 XP) -> rank 2 with 100 XP and one coin; it costs 500 credits.
		RankUpData unlockRank = null;
		DistrictData district = new DistrictData();
		district.m_DistrictID = 1;
		player.UnlockDistrict(new PlayerData(player.Data), new Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>>(), district, (a_Rank, a_Completed) => unlockRank = a_Rank);
		RunUntil(() => unlockRank != null);
		Assert.Equal(2, unlockRank.NewRank);
		Assert.Equal(new[] { 2, 100, 500, coins + 1 }, new[] { player.Rank, player.Experience, player.Credits, player.Coins });
		Assert.Contains(district, player.Data.m_Districts);

		PlayerData saved = player.LoadLocalDataFromXML(ServerAPI.Get().ServerID);
		Assert.Equal("Commander", saved.m_Name);
		Assert.Equal(2, saved.m_Districts.Count);
		Assert.Equal(500, saved.m_Credits);

		// Claiming two challenges: 500 XP for the first (rank 2 -> 4 with 50 XP, two coins), a unit for the second.
		List<ItemContent> rewards = null;
		player.ClaimChallengeRewards(new[] { 0, 1 }, (a_Rewards, a_Rank, a_Claimed, a_Categories, a_Completed) => rewards = a_Rewards);
		RunUntil(() => rewards != null);
		Assert.Equal(2, rewards.Count);
		Assert.Equal(new[] { 4, 50, coins + 3 }, new[] { player.Rank, player.Experience, player.Coins });
		Assert.Equal(units + 1, Array.FindAll(player.Data.m_AvailableUnits, a_Unit => a_Unit != null).Length);
	}
}
