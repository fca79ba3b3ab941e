/*
 * Logs in offline, completes the main tutorial guide, and starts the newest unlocked campaign
 * mission. It then reports results through MissionCompleted and waits for the callback. The tests
 * check credits, XP, medals, unlocks, the first-win rewards and rank-ups on the player's data
 * afterwards. Each test starts the mission before completing it, because the start is what spends
 * energy.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// A finished campaign mission scored on the offline server.
/// </summary>
public class ScoreTests : GameTestBase
{
	/// <summary>Logs in past the main tutorial (so missions go through the server) and gets the newest mission.</summary>
	private static CampaignPlayableMission StartNewestMission(Player a_Player)
	{
		a_Player.CompleteGuide(Player.EGuides.MainTutorial);
		GameData.MissionDefinition def;
		Assert.True(GameData.FindMissionForID(a_Player.Data.m_LastUnlockedMissionID, out def));
		bool started = false;
		// Starting the attack spends energy, which the first test checks.
		a_Player.StartCampaignAttack(def.MissionID, 0, () => started = true, null);
		RunUntil(() => started);
		// The mission is built with no units; only its definition matters for scoring.
		return new CampaignPlayableMission(def, new AvailableUnit[0], null);
	}

	private static MissionCompletedResult Complete(Player a_Player, PlayableMission a_Mission, int a_Credits, bool a_Won, int a_Killed, int a_Total)
	{
		MissionCompletedResult result = null;
		// The result arrives through the callback, so RunUntil waits for it. The three other
		// credit amounts and the last count are passed as 0.
		a_Player.MissionCompleted(a_Mission, a_Credits, 0, 0, 0, a_Won, a_Won ? -1 : 0, new int[0], a_Total, a_Killed, 0,
			(MissionCompletedResult a_Result, List<ChallengeProgress> a_Challenges) => result = a_Result);
		RunUntil(() => result != null);
		return result;
	}

	private static int CountUnits(Player a_Player)
	{
		// Counts filled unit slots; empty slots are null.
		return System.Array.FindAll(a_Player.Data.m_AvailableUnits, a_Unit => a_Unit != null).Length;
	}

	[Fact]
	public void WinningTheNewestMissionGivesCreditsXpGoldMedalRewardsAndUnlocksTheNext()
	{
		Player player = LogInOffline();
		int energy = player.Energy, credits = player.Credits, coins = player.Coins, units = CountUnits(player);
		CampaignPlayableMission mission = StartNewestMission(player);
		Assert.True(player.Energy < energy);

		MissionCompletedResult result = Complete(player, mission, 300, true, 10, 10);

		Assert.Equal(credits + 300, player.Credits);
		// This guard keeps XPGold below the first rank-up cost. Without a rank-up, experience
		// equals XPGold exactly.
		Assert.True(mission.Definition.XPGold < PlayerFunctions.GetRankUpExperienceCostForRank(1));
		Assert.Equal(mission.Definition.XPGold, player.Experience);
		Assert.Equal(EMedalType.Gold, MedalsBitField.ReadMedalType(player.Data.m_MissionMedals, mission.MissionID));
		Assert.Equal(mission.MissionID + 1, player.Data.m_LastUnlockedMissionID);
		// One unit for the mission; the first win of a campaign mission also gives one coin.
		ItemContent_Unit unit = Assert.IsType<ItemContent_Unit>(Assert.Single(result.m_MissionRewards));
		Assert.IsType<ItemContent_Coins>(Assert.Single(result.m_ChapterRewards));
		Assert.Equal(coins + 1 + result.m_RankUpData.RewardGold, player.Coins);
		Assert.Equal(units + 1, CountUnits(player));
		// The result is also saved: Player.xml holds the new credit total.
		Assert.Contains("<Credits>" + player.Credits + "</Credits>", File.ReadAllText(Path.Combine(m_DataPath, "Player.xml")));
	}

	[Fact]
	public void LossesAndReplaysKeepTheBestMedalAndGiveNoFirstWinRewards()
	{
		Player player = LogInOffline();
		CampaignPlayableMission mission = StartNewestMission(player);
		int credits = player.Credits;

		// A loss keeps AttackLostCreditsPercentage of the credits and the defeat XP; nothing is unlocked.
		MissionCompletedResult lost = Complete(player, mission, 300, false, 10, 10);
		// Integer percentage: with a percentage of 50, 300 becomes 150.
		Assert.Equal(credits + 300 * GameData.GameValues.AttackLostCreditsPercentage / 100, player.Credits);
		Assert.Equal(mission.Definition.XPDefeat, player.Experience);
		Assert.Empty(lost.m_MissionRewards);
		Assert.Equal(EMedalType.Loss, MedalsBitField.ReadMedalType(player.Data.m_MissionMedals, mission.MissionID));
		Assert.Equal(mission.MissionID, player.Data.m_LastUnlockedMissionID);

		// A full win with 10 of 10 kills sets the gold medal before the replay.
		Complete(player, mission, 0, true, 10, 10);
		// A replay won with no kills earns bronze: the gold stays, no coin, no second unlock.
		MissionCompletedResult replay = Complete(player, mission, 0, true, 0, 10);
		Assert.Equal(EMedalType.Gold, MedalsBitField.ReadMedalType(player.Data.m_MissionMedals, mission.MissionID));
		Assert.Equal(mission.MissionID + 1, player.Data.m_LastUnlockedMissionID);
		Assert.Empty(replay.m_ChapterRewards);
		// XP adds up over the three runs: defeat, then gold, then bronze.
		Assert.Equal(mission.Definition.XPDefeat + mission.Definition.XPGold + mission.Definition.XPBronze, player.Experience);
	}

	[Fact]
	public void CreditsAreCappedAndXpPastTheRankCostRanksUpWithACoinAndFullEnergy()
	{
		Player player = LogInOffline();
		CampaignPlayableMission mission = StartNewestMission(player);
		// Only 100 below the cap, so the 300 earned is cut off at MaxCredits.
		player.Data.m_Credits = player.MaxCredits - 100;
		int cost = PlayerFunctions.GetRankUpExperienceCostForRank(1);
		// Five XP short of the cost. With a cost of 100 and an XPGold of 20, 95 + 20 = 115, and
		// 115 − 100 leaves 15, which is XPGold − 5.
		player.Data.SetRank(1, cost - 5);
		int coins = player.Coins;

		MissionCompletedResult result = Complete(player, mission, 300, true, 10, 10);

		Assert.Equal(player.MaxCredits, player.Credits);
		Assert.Equal(2, player.Rank);
		Assert.Equal(mission.Definition.XPGold - 5, player.Experience);
		Assert.Equal(1, result.m_RankUpData.RewardGold);
		// One coin comes from the first win and one from the rank-up reward.
		Assert.Equal(coins + 1 + 1, player.Coins);
		Assert.Equal(GameData.GameValues.MaxEnergy, player.Energy);
	}
}
