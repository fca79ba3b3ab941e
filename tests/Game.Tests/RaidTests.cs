using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// A raid on a matchmade opponent's base started on the offline server (the opponent's data and raid
/// districts), loaded as the mission loads it (the opponent's base in playerbase01 with its structures from their
/// prefabs, under base_attack), then finished through Player.MissionCompleted (FinishPVP): the stolen, structure and
/// unit credits are paid, a lost raid keeps AttackLostCreditsPercentage of them. The routes and the silo stealing
/// stay unrun here.
/// </summary>
public class RaidTests : HQTestBase
{
	private static PVPPlayableMission StartRaid(Player a_Player)
	{
		Opponent opponent = null;
		a_Player.GetMatchmakingOpponent(a_Opponent => opponent = a_Opponent, null);
		RunUntil(() => opponent != null);
		PVPPlayableMission raid = null;
		a_Player.StartPVPAttack(opponent, -1, (a_Data, a_Districts) =>
			raid = new PVPPlayableMission(opponent, a_Data, a_Districts, MissionScenes.SquadOf(a_Player), null), null);
		RunUntil(() => raid != null);
		return raid;
	}

	private static MissionCompletedResult Finish(Player a_Player, PVPPlayableMission a_Raid, bool a_Won)
	{
		MissionCompletedResult result = null;
		// 100 unit, 50 structure, 30 foundry and 20 HQ credits; 4 of 6 enemies killed.
		a_Player.MissionCompleted(a_Raid, 100, 50, 30, 20, a_Won, 1, new int[0], 6, 4, 2,
			(MissionCompletedResult a_Result, List<ChallengeProgress> a_Challenges) => result = a_Result);
		RunUntil(() => result != null);
		return result;
	}

	[Fact]
	public void RaidLoadsTheOpponentsBaseThenPaysEveryStolenCreditAndALostRaidItsShare()
	{
		Player player = LogInWithBase();
		PVPPlayableMission raid = StartRaid(player);
		Assert.NotNull(raid.OpponentPlayerData);
		Assert.NotNull(raid.RaidDistricts);
		int credits = player.Credits;

		// The opponent's base, loaded under the raid scene as the mission loads it.
		PlayerBase playerBase = null;
		Engine.RegisterScene(LoadLevelUtil.PlayerBaseSceneName, () => playerBase = NewPlayerBase(-80));
		AttackScenes.Register(LoadLevelUtil.BaseAttackSceneName);
		AttackScenes.Load(raid);
		Assert.Equal(3, playerBase.HQDistrict.Structures.Count);
		Assert.All(playerBase.HQDistrict.Structures, a_Structure => Assert.NotNull(a_Structure.UnitShielding.HealthBar));

		Finish(player, raid, true);
		Assert.Equal(credits + 200, player.Credits);

		credits = player.Credits;
		Finish(player, StartRaid(player), false);
		Assert.Equal(credits + MathFunctions.GetPercent(200, GameData.GameValues.AttackLostCreditsPercentage), player.Credits);
	}
}
