/*
 * Spawns a fixed sequence of enemy minions one at a time, from an XML description chosen by boss,
 * stage and spawner ID. Init loads and deserializes that description, and Begin starts spawning.
 * Each minion's death triggers the next spawn after that entry's random delay, so this spawner has
 * at most one minion alive at once. End clears m_Spawning, which the spawn coroutine checks both
 * after its delay and after creation, and it can kill the current minion. Deaths are passed on to
 * the callback given to Begin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class MinionSpawner : MonoBehaviour
{
	[XmlTypeAttribute(TypeName = "Unit")]
	public sealed class SpawnerUnit
	{
		[XmlElementAttribute("UnitID")]
		public int m_UnitID;

		[XmlElementAttribute("Level")]
		public int m_Level;

		[XmlElementAttribute("DelayMin")]
		public float m_DelayMin;

		[XmlElementAttribute("DelayMax")]
		public float m_DelayMax;
	}

	[XmlTypeAttribute(TypeName = "SpawnerDescription")]
	public sealed class SpawnerDescription
	{
		[XmlArrayAttribute("SpawnerUnits")]
		public SpawnerUnit[] m_Units;
	}

	/// <summary>
	/// Filled with boss, stage and spawner IDs: 2, 1 and 3 give Spawners/Boss2Stage1Spawner3.
	/// </summary>
	private const string SpawnerXMLFileConvention = "Spawners/Boss{0}Stage{1}Spawner{2}";

	[SerializeField]
	private int m_SpawnerID;

	[SerializeField]
	private MinionSpline[] m_MinionSplines;

	private Action<UnitShielding> m_OnMinionDiedCallback;

	private SpawnerDescription m_Description;

	private int m_CurrentUnitIndex;

	private Unit m_CurrentSpawnedUnit;

	private bool m_Spawning;

	public IEnumerator Init(GameData.BossEventStage a_BossEventStage)
	{
		int bossID = a_BossEventStage.m_BossID;
		int stageID = a_BossEventStage.m_StageID;
		m_Spawning = false;
		string spawnerFileName = string.Format(SpawnerXMLFileConvention, bossID, stageID, m_SpawnerID);
		AssetManager.AssetLoader<TextAsset> textLoader;
		yield return AssetManager.GetInstance().LoadContainedAsset(GameData.m_GameDataContainerName, spawnerFileName, out textLoader);
		TextAsset spawnerXML = textLoader.Result;
		// A missing file leaves m_Description as it was (null on first use), and SpawnNextMinion
		// spawns nothing while it is null.
		if (spawnerXML == null)
		{
			Debug.LogError(string.Format("MinionSpawner.Init(): Spawner description '{0}' not found! If you want to disable this spawner, create a valid descriptor file without units in it!", spawnerFileName));
			yield break;
		}
		try
		{
			XmlSerializer serializer = new XmlSerializer(typeof(SpawnerDescription));
			m_Description = (SpawnerDescription)serializer.Deserialize(new StringReader(spawnerXML.text));
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("MinionSpawner.Init(): Invalid spawner description: {0}", e.Message));
		}
	}

	public void Begin(Action<UnitShielding> a_OnMinionDiedCallback)
	{
		m_OnMinionDiedCallback = a_OnMinionDiedCallback;
		m_Spawning = true;
		StartCoroutine(SpawnNextMinion());
	}

	public void End(bool a_KillUnits)
	{
		m_Spawning = false;
		if (m_CurrentSpawnedUnit != null && a_KillUnits)
		{
			m_CurrentSpawnedUnit.UnitShielding.Die();
		}
	}

	private IEnumerator SpawnNextMinion()
	{
		// Once m_CurrentUnitIndex passes the last entry, nothing more spawns. The index is never
		// reset in this class, so it keeps advancing across Begin calls.
		if (m_Description != null && m_CurrentUnitIndex < m_Description.m_Units.Length)
		{
			SpawnerUnit spawnerUnit = m_Description.m_Units[m_CurrentUnitIndex];
			yield return new WaitForSeconds(UnityEngine.Random.Range(spawnerUnit.m_DelayMin, spawnerUnit.m_DelayMax));
			// End may have been called during the delay; in that case the index is not advanced.
			if (!m_Spawning)
			{
				yield break;
			}
			GameData.UnitDefinition def;
			if (GameData.FindUnitDefinitionForUnitID(spawnerUnit.m_UnitID, out def))
			{
				GameObject unit = null;
				// The created object arrives through the callback, and the lines below expect unit
				// to be set by the time this coroutine finishes.
				yield return StartCoroutine(UnitCreator.CreateUnit(def, base.gameObject, Unit.EFaction.ENEMY, spawnerUnit.m_Level, false, true, delegate(GameObject a_Result)
				{
					unit = a_Result;
				}));
				// Each minion follows one of the serialized splines, picked at random.
				MinionSpline spline = m_MinionSplines[UnityEngine.Random.Range(0, m_MinionSplines.Length)];
				spline.Play(unit.transform);
				unit.GetComponent<UnitShielding>().EventUnitDied += MinionDied;
				m_CurrentSpawnedUnit = unit.GetComponent<Unit>();
				// If End ran while the unit was being created, the new minion is killed at once,
				// whatever a_KillUnits was.
				if (!m_Spawning)
				{
					m_CurrentSpawnedUnit.UnitShielding.Die();
				}
			}
			else
			{
				Debug.LogError(string.Format("MinionSpawner ({0}): Can't spawn next unit with ID {1}", m_SpawnerID, spawnerUnit.m_UnitID));
			}
			// An unknown unit ID is skipped by advancing the index, but nothing schedules another
			// spawn, because only MinionDied starts the next one.
			m_CurrentUnitIndex++;
		}
	}

	private void MinionDied(UnitShielding a_UnitShielding)
	{
		if (m_OnMinionDiedCallback != null)
		{
			m_OnMinionDiedCallback(a_UnitShielding);
		}
		// Clearing the current unit here keeps the hint animation methods from acting on a dead
		// minion.
		m_CurrentSpawnedUnit = null;
		if (m_Spawning)
		{
			StartCoroutine(SpawnNextMinion());
		}
	}

	public void PlayAttackMultiplierHintAnimation(Unit a_SelectedSquadUnit)
	{
		if (m_CurrentSpawnedUnit != null)
		{
			AttackMultiplierAnimationFunctions.Play(a_SelectedSquadUnit, m_CurrentSpawnedUnit);
		}
	}

	public void StopAttackMultiplierHintAnimation()
	{
		if (m_CurrentSpawnedUnit != null)
		{
			AttackMultiplierAnimationFunctions.Stop(m_CurrentSpawnedUnit);
		}
	}
}
