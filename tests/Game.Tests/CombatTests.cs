using UnityEngine;
using Xunit;

/// <summary>
/// Units made by UnitCreator from the Units/* prefabs on a mission's unit slot and as the squad makes
/// them, their turrets and targeting, a volley of pooled projectiles at a unit entering range, and damage through
/// UnitShielding (shields, damage modes, attack-type multipliers, death once).
/// </summary>
public class CombatTests : GameTestBase
{
	/// <summary>Spawns a_Unit on a scene unit slot (UnitSlot.Init, as Mission does) and returns the unit.</summary>
	private static Unit SpawnEnemy(AvailableUnit a_Unit)
	{
		UnitSlot slot = new GameObject("Slot").AddComponent<UnitSlot>();
		bool done = false;
		CoroutineExecutor.Get().StartCoroutine(Spawn(slot, a_Unit, () => done = true));
		RunUntil(() => done);
		return slot.SpawnedUnit;
	}

	/// <summary>Logs in offline and spawns the enemy of mission 1's slot 1 (a rockets unit).</summary>
	private static Unit SpawnMissionOneEnemy()
	{
		AvailableUnit enemy;
		Assert.True(MissionScenes.HoldMission(LogInOffline(), 1).GetAvailableUnitOnSlot(1, out enemy));
		return SpawnEnemy(enemy);
	}

	private static System.Collections.IEnumerator Spawn(UnitSlot a_Slot, AvailableUnit a_Unit, System.Action a_Done)
	{
		yield return a_Slot.StartCoroutine(a_Slot.Init(a_Unit));
		a_Done();
	}

	[Fact]
	public void AnEnemyOnItsSlotGetsScaledHealthAndTurretsThatFireAtAUnitEnteringItsRange()
	{
		Player player = LogInOffline();
		CampaignPlayableMission mission = MissionScenes.HoldMission(player, 1);
		AvailableUnit enemy;
		// Slot 1 holds a rockets unit: its targeting needs no line of sight (a raycast, which finds nothing here).
		Assert.True(mission.GetAvailableUnitOnSlot(1, out enemy));

		Unit unit = SpawnEnemy(enemy);
		Engine.Tick();

		Assert.NotNull(unit);
		Assert.Equal(Unit.EFaction.ENEMY, unit.Faction);
		Assert.Same(enemy, unit.AvailableUnit);
		GameData.GameValueList values = GameData.GameValues;
		int hp = Mathf.CeilToInt(enemy.Health * values.EnemyHPMultiplier);
		hp = Mathf.CeilToInt(hp * (1f - values.Chapter1HPFactor * (6 - mission.MissionID)));
		Assert.Equal(hp, unit.UnitShielding.MaxHealth);
		Assert.Equal(hp, unit.UnitShielding.Health);
		TurretManager turrets = unit.AIController.GetComponent<TurretManager>();
		Assert.Equal(Mathf.CeilToInt(enemy.m_UnitDefinition.m_MaxRange * values.EnemyRangeMultiplier), turrets.MaxRange);
		Turret[] guns = turrets.GetComponentsInChildren<Turret>();
		Assert.Equal(new[] { "Turret1", "Turret2" }, System.Array.ConvertAll(guns, a_Gun => a_Gun.name));
		Assert.NotNull(unit.AIController.TargetingBehaviour);

		// Tier-2 units as the squad creates them, ahead of the enemy: model, weapon, shield and ability from their own prefabs.
		GameObject created = null;
		foreach (int id in new[] { 11, 810 })
		{
			GameData.UnitDefinition definition;
			Assert.True(GameData.FindUnitDefinitionForUnitID(id, out definition));
			created = null;
			GameObject squadSlot = new GameObject("SquadSlot");
			squadSlot.transform.position = new Vector3(0f, 0f, 15f);
			CoroutineExecutor.Get().StartCoroutine(UnitCreator.CreatePlayerUnit(AvailableUnit.CreateWithLevel(definition, 1, -1), squadSlot, a_Unit => created = a_Unit));
			RunUntil(() => created != null);
			Assert.Equal(2, created.GetComponentsInChildren<Turret>().Length);
			Assert.NotNull(created.GetComponentInChildren<Ability>());
			Assert.NotNull(created.GetComponentInChildren<Shield>());
		}

		// Unit 810 enters the enemy's range (the trigger that physics would send); the enemy takes it as its
		// target and at its first volley each turret fires a projectile of its weapon's prefab from the pools.
		ObjectPool[] pools = LoadPools("Projectiles/Bullet", "Effects/MuzzleFlash");
		Collider collider = created.AddComponent<SphereCollider>();
		unit.AIController.transform.Find("MaxRangeCollider").SendMessage("OnTriggerEnter", collider);
		RunUntil(() => pools[0].UsedObjects.Count == 2, 100);
		Assert.Equal(2, pools[1].UsedObjects.Count);
		Engine.Tick();
		foreach (Projectile projectile in pools[0].UsedObjects)
		{
			Assert.Equal(Mathf.RoundToInt(guns[0].BaseDamage), projectile.Damage);
			Assert.True(projectile.transform.position.z > 0f);
		}
	}

	/// <summary>The object_pools scene, loaded as the start-up loads it, with a pool of two copies of each shipped prefab.</summary>
	private static ObjectPool[] LoadPools(params string[] a_Prefabs)
	{
		ObjectPool[] pools = new ObjectPool[a_Prefabs.Length];
		Engine.RegisterScene(LoadLevelUtil.ObjectPoolsSceneName, delegate()
		{
			for (int p = 0; p < pools.Length; p++)
			{
				pools[p] = new GameObject("Pool").AddComponent<ObjectPool>();
				pools[p].PoolablePrefab = (GameObject)Resources.Load(a_Prefabs[p]);
				VGPoolableObject[] objects = new VGPoolableObject[2];
				for (int i = 0; i < objects.Length; i++)
				{
					objects[i] = ((GameObject)Object.Instantiate(pools[p].PoolablePrefab)).GetComponent<VGPoolableObject>();
					objects[i].transform.parent = pools[p].transform;
				}
				Set(pools[p], "m_PoolObjects", objects);
			}
		});
		Application.LoadLevelAdditive(LoadLevelUtil.ObjectPoolsSceneName);
		Engine.Tick();
		return pools;
	}

	[Fact]
	public void AProjectileWithoutAnImpactSocketStillWatchesTheScreenEdge()
	{
		GameObject shot = new GameObject("Shot");
		shot.AddComponent<DamageDirect>();
		CheckFrustum frustum = shot.AddComponent<CheckFrustum>();
		// Awake looks up the missing socket_impact; the impact then falls back to the projectile's own transform.
		Assert.DoesNotContain("Exception", CaptureLog(() => shot.AddComponent<RaycastProjectile>()));
		Assert.NotNull(Get<System.Action<bool>>(frustum, "VisibilityChangedEvent"));
	}

	[Fact]
	public void DamageGoesThroughTheShieldScalesByAttackTypeAndKillsOnce()
	{
		Unit enemy = SpawnMissionOneEnemy();
		UnitShielding health = enemy.UnitShielding;
		int deaths = 0;
		health.EventUnitDied += a_Unit => deaths++;
		int hp = health.MaxHealth;

		// The shield lets 10 of 30 through; half of the 20 it absorbs still reaches the health.
		health.IsShielded = true;
		health.OnShieldDamage = a_Damage => 10f;
		health.AbsorbedDamageMultiplier = 0.5f;
		Assert.Equal(Surface.ESurfaceType.SHIELD, health.ReceiveDamage(30, false));
		Assert.Equal(hp -= 20, health.Health);
		health.ReceiveDamage(30, true);
		Assert.Equal(hp -= 30, health.Health);
		health.IsShielded = false;

		GameData.EShieldingType armour = enemy.AvailableUnit.m_UnitDefinition.m_Class.m_ShieldingType;
		float multiplier = GameData.GetDamageMultiplier(GameData.EAttackType.TRACKED_ABILITY, armour);
		health.ReceiveDamage(20, GameData.EAttackType.TRACKED_ABILITY);
		Assert.Equal(hp -= Mathf.RoundToInt(20 * multiplier), health.Health);

		health.DamageReceiveMode = UnitShielding.EDamageReceiveMode.IMPERVIOUS;
		health.ReceiveDamage(int.MaxValue, false);
		Assert.Equal(hp, health.Health);
		health.DamageReceiveMode = UnitShielding.EDamageReceiveMode.INVULNERABLE;
		health.ReceiveDamage(int.MaxValue, false);
		Assert.Equal(1, health.Health);
		Assert.Equal(0, deaths);

		health.DamageReceiveMode = UnitShielding.EDamageReceiveMode.DAMAGE;
		health.ReceiveDamage(int.MaxValue, false);
		health.ReceiveDamage(5, false);
		health.Die();
		Assert.True(health.IsDead);
		Assert.Equal(0, health.Health);
		Assert.Equal(1, deaths);
	}

	[Fact]
	public void AnEnemyOnScreenWhenRegisteredCountsAsVisibleUntilItDies()
	{
		Unit unit = SpawnMissionOneEnemy();
		// With no main camera, CheckFrustum counts the unit as on screen.
		Assert.True(unit.VisibilityChecker.Visible);

		AliveVisibleUnitCounter counter = new AliveVisibleUnitCounter();
		int count = 0;
		counter.UnitCountChanged += a_Count => count = a_Count;
		counter.RegisterUnit(unit);
		Assert.Equal(1, count);
		unit.UnitShielding.Die();
		Assert.Equal(0, count);
	}
}
