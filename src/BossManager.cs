/*
 * Runs a boss encounter. The Init coroutine loads and instantiates the boss's abilities and
 * initializes the given minion spawners. Begin then registers the living squad units as targets,
 * starts the spawners and launches a loop that repeatedly picks a random target and ability, shows
 * a reticule and executes it. Init must run to completion before Begin, since Begin relies on the
 * abilities, spawners and definition that Init stores. The targeting loop stops once every target
 * has died or the squad's game ends, and End detaches the boss model, plays its death animation
 * and ends the spawners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public sealed class BossManager : MonoBehaviour
{
	[SerializeField]
	private Ability[] m_AbilitiesPrefabs;

	private List<Ability> m_Abilities;

	private List<UnitShielding> m_Targets;

	private MinionSpawner[] m_MinionSpawners;

	private Unit m_BossUnit;

	private BossAnimations m_BossAnimations;

	private GameData.BossUnitDefinition m_BossDefinition;

	private float m_PickupDropRate;

	private int m_BossCreditsReward;

	public event Action<UnitShielding> OnMinionDied;

	public float PickupDropRate
	{
		get
		{
			return m_PickupDropRate;
		}
	}

	public int BossCreditsReward
	{
		get
		{
			return m_BossCreditsReward;
		}
	}

	public Unit BossUnit
	{
		get
		{
			return m_BossUnit;
		}
	}

	/// <summary>
	/// Each yield waits on one asset load or one spawner's Init, so abilities and spawners are
	/// prepared one after another. m_BossAnimations is looked up only after all of them have
	/// finished.
	/// </summary>
	public IEnumerator Init(GameData.BossEventStage a_BossEventStage, Unit a_BossUnit, MinionSpawner[] a_MinionSpawners)
	{
		m_BossDefinition = a_BossEventStage.m_BossUnitDefinition;
		m_BossUnit = a_BossUnit;
		m_PickupDropRate = a_BossEventStage.m_PickupDropRate;
		m_BossCreditsReward = a_BossEventStage.m_CreditsReward;
		m_Abilities = new List<Ability>(m_BossDefinition.m_BossAbilityDefinitions.Length);
		GameData.AbilityDefinition[] bossAbilityDefinitions = m_BossDefinition.m_BossAbilityDefinitions;
		foreach (GameData.AbilityDefinition abilityDef in bossAbilityDefinitions)
		{
			AssetManager.AssetLoader<GameObject> loader;
			yield return AssetManager.GetInstance().LoadAsset(abilityDef.m_Prefab, out loader);
			Ability instance = ((GameObject)UnityEngine.Object.Instantiate(loader.Result)).GetComponent<Ability>();
			m_Abilities.Add(instance);
			instance.Init(m_BossUnit, m_BossDefinition.m_BaseDPS, abilityDef.m_AttackType);
			instance.transform.parent = base.transform;
		}
		if (a_MinionSpawners != null)
		{
			m_MinionSpawners = a_MinionSpawners;
			MinionSpawner[] minionSpawners = m_MinionSpawners;
			foreach (MinionSpawner minionSpawner in minionSpawners)
			{
				yield return StartCoroutine(minionSpawner.Init(a_BossEventStage));
			}
		}
		m_BossAnimations = m_BossUnit.Model.GetComponentInChildren<BossAnimations>();
	}

	public void Begin(Squad a_Squad, Action a_OnBossDiedCallback)
	{
		Unit[] squadUnits = a_Squad.SquadUnits;
		m_Targets = new List<UnitShielding>(squadUnits.Length);
		for (int i = 0; i < squadUnits.Length; i++)
		{
			UnitShielding unitShielding = squadUnits[i].UnitShielding;
			// Dead units are logged and skipped, so m_Targets starts with live units only.
			if (unitShielding.IsDead)
			{
				Debug.LogError("BossManager.Init(): Ignoring dead unit that has been passed as a target.");
				continue;
			}
			m_Targets.Add(unitShielding);
			unitShielding.EventUnitDied += TargetDied;
		}
		a_Squad.OnGameEnd += OnGameOver;
		if (m_MinionSpawners != null)
		{
			Array.ForEach(m_MinionSpawners, delegate(MinionSpawner spawner)
			{
				spawner.Begin(MinionDied);
			});
		}
		// The caller learns of the boss's death through this subscription rather than by polling.
		m_BossUnit.UnitShielding.EventUnitDied += delegate
		{
			a_OnBossDiedCallback();
		};
		StartCoroutine(UpdateAbilitiesTargeting());
	}

	public void End(bool a_KillUnits)
	{
		// Moves the boss model from under the unit transform to the unit's parent before the death
		// animation plays.
		m_BossUnit.Model.parent = m_BossUnit.Transform.parent;
		if (m_BossAnimations != null && m_BossAnimations.DeathAnimation != null)
		{
			m_BossAnimations.DeathAnimation.Play();
		}
		if (m_MinionSpawners != null)
		{
			Array.ForEach(m_MinionSpawners, delegate(MinionSpawner spawner)
			{
				spawner.End(a_KillUnits);
			});
		}
	}

	public void SetTargetableAndDamageable()
	{
		m_BossUnit.UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.DAMAGE;
		m_BossUnit.SetUnitTargetable();
	}

	public void SetUntargetableAndImpervious()
	{
		m_BossUnit.UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.IMPERVIOUS;
		m_BossUnit.SetUnitUntargetable();
	}

	private void TargetDied(UnitShielding a_UnitShielding)
	{
		m_Targets.Remove(a_UnitShielding);
		// With no targets left the loop has nothing to aim at, so every coroutine on this
		// component is stopped, including any running UpdateAbilitiesTargeting.
		if (m_Targets.Count == 0)
		{
			StopAllCoroutines();
		}
	}

	private void MinionDied(UnitShielding a_UnitShielding)
	{
		// Minion deaths that happen after the boss has died are not forwarded to OnMinionDied
		// listeners.
		if (!m_BossUnit.UnitShielding.IsDead && this.OnMinionDied != null)
		{
			this.OnMinionDied(a_UnitShielding);
		}
	}

	private void OnGameOver()
	{
		StopAllCoroutines();
		foreach (Ability ability in m_Abilities)
		{
			ability.HideReticule();
		}
	}

	private IEnumerator UpdateAbilitiesTargeting()
	{
		Ability selectedAbility = null;
		while (true)
		{
			// The idle delay before each attempt is drawn from the boss definition's range. When
			// m_Targets is empty, the loop simply waits again.
			float idleTime = UnityEngine.Random.Range(m_BossDefinition.m_AbilityDelayMin, m_BossDefinition.m_AbilityDelayMax);
			yield return new WaitForSeconds(idleTime);
			if (m_Targets.Count > 0)
			{
				UnitShielding selectedTarget = m_Targets[UnityEngine.Random.Range(0, m_Targets.Count)];
				// The int overload of Random.Range excludes its upper bound, so with 3 targets the
				// index is 0, 1 or 2. An empty m_Abilities would make this index throw.
				selectedAbility = m_Abilities[UnityEngine.Random.Range(0, m_Abilities.Count)];
				selectedAbility.SetReticulePosition(selectedTarget.Transform.position);
				selectedAbility.ShowReticule();
				float targetingTime = UnityEngine.Random.Range(m_BossDefinition.m_AbilityTargetingTimeMin, m_BossDefinition.m_AbilityTargetingTimeMax);
				yield return new WaitForSeconds(targetingTime);
				// After the targeting time the reticule is ghosted and the ability fires from the
				// boss's position. The next idle delay starts only once IsExecuting turns false.
				selectedAbility.GhostReticule();
				selectedAbility.Execute(base.transform.position);
				while (selectedAbility.IsExecuting)
				{
					yield return null;
				}
			}
		}
	}
}
