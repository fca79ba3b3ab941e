using UnityEngine;
using Xunit;

/// <summary>
/// A boss-event stage in its mission: the boss on its slot with its shield and abilities, the squad starting
/// in the standoff; when the standoff starts, the spawners send their minions one at a time (a kill counts and
/// brings the next), the boss aims its ability at a squad unit, and the boss's death gives its credits and victory;
/// the next stage then loads with its own boss.
/// </summary>
public class BossTests : PauseTestBase
{
	[Fact]
	public void BossFightSpawnsMinionsInTurnAimsAbilitiesAndPaysOnTheBossDeathThenStageTwoLoads()
	{
		Player player = LogInOffline();
		player.CompleteTutorialStage(Player.ETutorialStages.PvPMission);
		GameData.BossEvent bossEvent = GameData.GetActiveBossEvent(player.NowUTC);
		EventPlayableMission mission = new EventPlayableMission(bossEvent, 1, MissionScenes.SquadOf(player), null, null);
		AttackScenes.Register("route02", 2);
		Squad squad = AttackScenes.Load(mission);

		BossSlot slot = (BossSlot)Object.FindObjectOfType(typeof(BossSlot));
		Unit boss = slot.SpawnedUnit;
		BossManager manager = boss.GetComponent<BossManager>();
		Assert.Equal(mission.BossEventStage.m_BossUnitDefinition.m_UnitID, boss.AvailableUnit.m_UnitDefinition.m_UnitID);
		Assert.NotNull(boss.GetComponentInChildren<EnemyShieldManager>());
		RadialAbility ability = manager.GetComponentInChildren<RadialAbility>();
		Assert.NotNull(ability);
		// Untouchable until the standoff starts; the squad waits at its standoff slots.
		Assert.Equal(Unit.EUnitTargetableState.UNTARGETABLE, boss.UnitTargetableState);
		Assert.False(squad.AbilitiesEnabled);
		bool standoff = false;
		squad.OnStandoffStarting += () => standoff = true;
		RunUntil(() => standoff, 300);
		Assert.Equal(Unit.EUnitTargetableState.TARGETABLE, boss.UnitTargetableState);

		// Spawner 1 of boss 1 stage 1 lists two minions, spawner 2 none: one minion at a time.
		MinionSpawner spawner = GameObject.Find("Spawner1").GetComponent<MinionSpawner>();
		RunUntil(() => spawner.GetComponentInChildren<Unit>() != null, 200);
		Assert.Null(GameObject.Find("Spawner2").GetComponentInChildren<Unit>());
		Unit minion = spawner.GetComponentInChildren<Unit>();
		Assert.Equal(2, minion.AvailableUnit.m_UnitDefinition.m_UnitID);
		// The spawner takes the minion on the frame after its creation.
		Engine.Tick();
		minion.UnitShielding.Die();
		Assert.Equal(1, squad.EnemiesKilled);
		int credits = GameData.GetCreditsRewardForUnitLevel(1);
		Assert.Equal(credits, squad.AccumulatedUnitCredits);
		RunUntil(() => spawner.GetComponentsInChildren<Unit>().Length == 2, 200);
		Unit next = spawner.GetComponentsInChildren<Unit>()[1];
		Assert.Equal(402, next.AvailableUnit.m_UnitDefinition.m_UnitID);

		// Within its delay and targeting time the boss aims its ability at one of the squad.
		Transform reticule = ability.transform.Find("Reticule");
		RunUntil(() => reticule.gameObject.activeSelf, 400);
		Assert.Contains(squad.SquadUnits, a_Unit => a_Unit.transform.position == reticule.position);

		boss.UnitShielding.Die();
		Assert.True(squad.Victory);
		Assert.Equal(credits + manager.BossCreditsReward, squad.AccumulatedUnitCredits);
		// The fight's end takes the living minion with it.
		Assert.True(next.UnitShielding.IsDead);

		// Stage 2 loads with its boss, 901, its turrets and the two abilities its definition lists.
		AttackScenes.Load(new EventPlayableMission(bossEvent, 2, MissionScenes.SquadOf(player), null, null));
		boss = ((BossSlot)Object.FindObjectOfType(typeof(BossSlot))).SpawnedUnit;
		Assert.Equal(901, boss.AvailableUnit.m_UnitDefinition.m_UnitID);
		Assert.Equal(2, boss.GetComponentsInChildren<Turret>().Length);
		Assert.NotNull(boss.GetComponentInChildren<RocketAbility>());
		Assert.NotNull(boss.GetComponentInChildren<LineAbility>());
	}
}
