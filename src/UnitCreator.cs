/*
 * Builds units as coroutines: it loads a unit's model and textures, creates a faction-specific
 * base prefab from Resources, attaches the model, then adds weaponry, stat multipliers and a
 * shield or ability. CreateUnit and CreateBoss both run CreateUnitModel, CreateUnitBase and
 * InitUnitWeaponry in that order, waiting on CoroutineExecutor and AssetManager loads. They hand
 * back the result through a callback, not a return value. Materials for textured models are cached
 * in a static dictionary keyed by textures and faction, so matching units share one material;
 * ResetState drops that cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public static class UnitCreator
{
	/// <summary>
	/// Cache key for vehicle materials; being a struct, it compares by field values, so the same
	/// base texture, decal texture and faction map to one material.
	/// </summary>
	private struct FactionTexturePair
	{
		public readonly Texture2D m_Texture1;
		public readonly Texture2D m_Texture2;
		public readonly Unit.EFaction m_Faction;

		public FactionTexturePair(Texture2D a_Texture1, Texture2D a_Texture2, Unit.EFaction a_Faction)
		{
			this.m_Texture1 = a_Texture1;
			this.m_Texture2 = a_Texture2;
			this.m_Faction = a_Faction;
		}
	}

	private const string m_BlackTexture = "Textures/black";

	private const string m_VehicleShaderName = "Vanguard/Vehicle";

	/// <summary>
	/// Shared instance that InitUnitWeaponry passes to each player unit's ManualTargetingBehaviour.
	/// </summary>
	public static readonly TargetingBehaviour PlayerAutoTargetingBehaviour = AvailableTargetingBehaviours.Get(AvailableTargetingBehaviours.EBehaviourType.EngageClosestTarget);

	/// <summary>
	/// Filled only by CreateUnitModel calls in AttackMode, and kept until ResetState replaces it.
	/// </summary>
	private static Dictionary<FactionTexturePair, Material> m_UsedMaterials = new Dictionary<FactionTexturePair, Material>();

	private const string m_PlayerUnitPath = "Units/Player";

	private const string m_EnemyUnitPath = "Units/Enemy";

	private const string m_BossUnitPath = "Units/Boss";

	public static void ResetState()
	{
		// The dictionary is replaced, not cleared, and nothing here destroys the materials it
		// held.
		m_UsedMaterials = new Dictionary<FactionTexturePair, Material>();
	}

	public static IEnumerator CreateBoss(GameData.BossEventStage a_BossEventStage, MinionSpawner[] a_MinionSpawners, GameObject a_Parent, Action<BossManager> a_Finished)
	{
		GameData.BossUnitDefinition bossDefinition = a_BossEventStage.m_BossUnitDefinition;
		// Bosses are always built at level 1.
		AvailableUnit availableUnit = AvailableUnit.CreateWithLevel(bossDefinition, 1, -1);
		Unit.EFaction faction = Unit.EFaction.ENEMY;

		GameObject modelInstance = null;
		// Each step waits for the coroutine before it, so the callback has set modelInstance
		// before CreateUnitBase uses it.
		yield return CoroutineExecutor.Get().StartCoroutine(CreateUnitModel(availableUnit, faction, delegate(GameObject a_Result)
		                                                                          {
			modelInstance = a_Result;
		}, Vector3.zero, Quaternion.identity));

		AssetManager.AssetLoader<GameObject> loader;
		yield return AssetManager.GetInstance().LoadAsset<GameObject>(
			bossDefinition.m_ShieldPrefab, out loader);
		GameObject bossShieldPrefab = loader.Result;

		// Bosses are never dynamic, so they get no rigidbody. They also skip ApplyMultipliers, so
		// they keep the definition's health and range.
		Unit unit = CreateUnitBase(availableUnit, modelInstance, a_Parent, faction, false, true);
		InitUnitWeaponry(unit, modelInstance);

		// Unlike ordinary standoff enemies, the boss shield takes its health threshold and
		// cooldown from the boss definition.
		EnemyShieldManager shieldManager = AddEnemyShieldManager(unit, bossShieldPrefab);
		shieldManager.MaxHealthPercentageThreshold = bossDefinition.m_ShieldMaxHealthPercentageThreshold;
		shieldManager.CooldownTime = bossDefinition.m_ShieldCooldownTime;			

		BossManager bossManager = unit.gameObject.AddComponent<BossManager>();
		// a_Finished is called only after BossManager.Init has finished.
		yield return CoroutineExecutor.Get().StartCoroutine(bossManager.Init(a_BossEventStage, unit, a_MinionSpawners));

		if (a_Finished != null)
		{
			a_Finished(bossManager);
		}
	}

	public static IEnumerator CreateUnit(GameData.UnitDefinition a_UnitDefinition, GameObject a_Parent, Unit.EFaction a_Faction, int a_Level, bool a_IsInStandoff, bool a_IsDynamic, Action<GameObject> a_Finished)
	{
		AvailableUnit availableUnit = AvailableUnit.CreateWithLevel(a_UnitDefinition, a_Level, -1);
		// Returns the enumerator without starting it, so the caller must run it as a coroutine.
		return CreateUnit(availableUnit, a_Parent, a_Faction, a_IsInStandoff, a_IsDynamic, a_Finished);
	}

	public static IEnumerator CreateUnit(AvailableUnit a_Unit, GameObject a_Parent, Unit.EFaction a_Faction, bool a_IsInStandoff, bool a_IsDynamic, Action<GameObject> a_Finished)
	{
		GameObject modelInstance = null;
		yield return CoroutineExecutor.Get().StartCoroutine(CreateUnitModel(a_Unit, a_Faction, delegate(GameObject a_Result)
		                                                                          {
			modelInstance = a_Result;
		}, Vector3.zero, Quaternion.identity));

		GameObject abilityPrefab = null;
		GameObject shieldPrefab = null;

		// Player units and standoff enemies load a shield prefab, and only players also load an
		// ability prefab; other enemies load neither, so both stay null.
		if (a_Faction == Unit.EFaction.PLAYER || (a_Faction == Unit.EFaction.ENEMY && a_IsInStandoff))
		{
			AssetManager.AssetLoader<GameObject> loader;
			yield return AssetManager.GetInstance().LoadAsset<GameObject>(
				a_Unit.m_UnitDefinition.m_ShieldPrefab, out loader);
			shieldPrefab = loader.Result;

			if (a_Faction == Unit.EFaction.PLAYER)
			{
				yield return AssetManager.GetInstance().LoadAsset<GameObject>(
					a_Unit.m_UnitDefinition.m_AbilityDefinition.m_Prefab, out loader);
				abilityPrefab = loader.Result;
			}
		}
		            
		// The order matters: weaponry reads the definition and faction that CreateUnitBase sets,
		// and the multipliers need the TurretManager that InitUnitWeaponry returns.
		Unit unit = CreateUnitBase(a_Unit, modelInstance, a_Parent, a_Faction, a_IsDynamic, false);
		TurretManager turretManager = InitUnitWeaponry(unit, modelInstance);
		ApplyMultipliers(unit, turretManager, a_IsInStandoff);

		// Standoff enemies get an EnemyShieldManager. Players pass their ability and shield to the
		// AbilityManager already on the base prefab. Other enemies get neither.
		if (a_IsInStandoff && a_Faction == Unit.EFaction.ENEMY)
		{
			AddEnemyShieldManager(unit, shieldPrefab);
		}		
		else if (a_Faction == Unit.EFaction.PLAYER)
		{
			AbilityManager manager = unit.GetComponent<AbilityManager>();
			if (manager != null)
			{
				manager.InitAbility(abilityPrefab, shieldPrefab, a_Unit);
			}
			else
			{
				Debug.LogError(string.Format("Unable to add ability to unit {0} as it has no AbilityManager component", unit.name));
			}
		}	

		if(a_Finished != null)
		{
			a_Finished(unit.gameObject);
		}
	}

	public static IEnumerator CreatePlayerUnit(AvailableUnit a_Unit, GameObject a_Parent, Action<GameObject> a_Finished)
	{				
		// Player units here are never in standoff and are always dynamic.
		yield return CoroutineExecutor.Get().StartCoroutine(CreateUnit(a_Unit, a_Parent, Unit.EFaction.PLAYER, false, true, a_Finished));
	}

	private static Unit CreateUnitBase(AvailableUnit a_AvailableUnit, GameObject a_UnitModel, GameObject a_Parent, Unit.EFaction a_Faction, bool a_IsDynamic, bool a_IsBoss)
	{
		GameData.UnitDefinition unitDefinition = a_AvailableUnit.m_UnitDefinition;

		string path = null;
		// The boss prefab is used only for enemy bosses; a player unit always uses the player
		// prefab.
		if (!a_IsBoss)
		{
			path = a_Faction == Unit.EFaction.PLAYER ? m_PlayerUnitPath : m_EnemyUnitPath;
		}
		else
		{
			path = a_Faction == Unit.EFaction.PLAYER ? m_PlayerUnitPath : m_BossUnitPath;
		}
		GameObject unitPrefab = (GameObject)Resources.Load(path, typeof(GameObject));
		
		// Spawned at the parent's pose, then reparented with zero local offsets so it sits exactly
		// on the parent.
		GameObject unitInstance = (GameObject)Object.Instantiate(unitPrefab, a_Parent.transform.position, a_Parent.transform.rotation);			
		
		Transform unitTransform = unitInstance.transform;
		unitTransform.parent = a_Parent.transform;		
		unitTransform.localPosition = Vector3.zero;
		unitTransform.localRotation = Quaternion.identity;

		UnitShielding unitShielding = unitInstance.GetComponent<UnitShielding>();
		unitShielding.ShieldingType = unitDefinition.m_Class.m_ShieldingType;
		// Starting health comes from the leveled unit; for enemies, ApplyMultipliers sets it
		// again.
		unitShielding.SetInitialHealth(a_AvailableUnit.Health);

		Unit unit = unitTransform.GetComponent<Unit>();
		unit.AttachModel(a_UnitModel);
		unit.Speed = unitDefinition.m_Class.m_Speed;
		unit.Faction = a_Faction;
		unit.AvailableUnit = a_AvailableUnit;

		// The base prefab must have no rigidbody of its own; if it has one, an error is logged and
		// null is returned.
		if (unitInstance.rigidbody != null)
		{
			Debug.LogError("UnitCreator.CreateUnitBase(): The unit prefab is not supposed to have any rigidbody components");
			return null;
		}

		// Dynamic units get a kinematic rigidbody, and IsStatic records the opposite flag.
		if (a_IsDynamic)
		{
			unitInstance.AddComponent<Rigidbody>().isKinematic = true;
		}
		unit.IsStatic = !a_IsDynamic;

		return unit;
	}

	private static void ApplyMultipliers(Unit a_Unit, TurretManager a_TurretManager, bool a_IsInStandoff)
	{
		// Only enemies are scaled; player units keep their base stats.
		if (a_Unit.Faction == Unit.EFaction.ENEMY)
		{
			AvailableUnit availableUnit = a_Unit.AvailableUnit;
			GameData.UnitDefinition unitDefinition = availableUnit.m_UnitDefinition;
			int hp = availableUnit.Health;
			int maxRange = unitDefinition.m_MaxRange;
			// Outside standoff, health and range are scaled and rounded up. For example, 100 HP at
			// a multiplier of 1.5 gives 150, and range 25 at 1.1 gives 27.5, rounded up to 28.
			if (!a_IsInStandoff)
			{
				hp = Mathf.CeilToInt(hp * GameData.GameValues.EnemyHPMultiplier);
				maxRange = Mathf.CeilToInt(maxRange * GameData.GameValues.EnemyRangeMultiplier);
				a_TurretManager.ApplyDPSMultiplier(GameData.GameValues.EnemySplineDPSMultiplier);

				// Early missions lower enemy health further. With a Chapter1HPFactor of 0.05 and
				// MissionID 2, the multiplier is 1 - 0.05 * (6 - 2) = 0.8, so 150 HP becomes 120.
				// At MissionID 6 and above there is no reduction.
				int numberOfChapter1Missions = 6;
				if (MissionLoader.CurrentMission.MissionID < numberOfChapter1Missions)
				{
					float chapter1Multiplier = 1.0f - GameData.GameValues.Chapter1HPFactor * (numberOfChapter1Missions - MissionLoader.CurrentMission.MissionID);
					hp = Mathf.CeilToInt(hp * chapter1Multiplier);
				}
			}
			else if (MissionLoader.CurrentMission.MissionType == GameData.EMissionType.PVP)
			{
				// Both standoff branches scale health and DPS but leave range at the definition's
				// value.
				hp = Mathf.CeilToInt(hp * GameData.GameValues.PVPHPMultiplier);
				a_TurretManager.ApplyDPSMultiplier(GameData.GameValues.EnemyPVPDPSMultiplier);
			}
			else
			{
				hp = Mathf.CeilToInt(hp * GameData.GameValues.StandoffHPMultiplier);
				a_TurretManager.ApplyDPSMultiplier(GameData.GameValues.EnemyStandoffDPSMultiplier);
			}

			// Overrides the health set in CreateUnitBase; MaxRange is written even when it was not
			// scaled.
			a_Unit.UnitShielding.SetInitialHealth(hp);
			a_TurretManager.MaxRange = maxRange;
		}
	}

	private static EnemyShieldManager AddEnemyShieldManager(Unit a_Unit, GameObject a_ShieldPrefab)
	{
		// The EnemyShieldManager is read from the prefab's root object, and the shield sits at the
		// unit's origin.
		GameObject shieldObject = (GameObject)Object.Instantiate(a_ShieldPrefab);
		shieldObject.transform.parent = a_Unit.transform;
		shieldObject.transform.localPosition = Vector3.zero;
		EnemyShieldManager enemyShieldManager = shieldObject.GetComponent<EnemyShieldManager>();
		enemyShieldManager.Init(a_Unit);

		return enemyShieldManager;
	}

	private static TurretManager InitUnitWeaponry(Unit a_Unit, GameObject a_UnitModel)
	{
		GameData.UnitDefinition unitDefinition = a_Unit.AvailableUnit.m_UnitDefinition;
		AIController aiController = a_Unit.AIController;
		Unit.EFaction faction = a_Unit.Faction;		
		if (faction == Unit.EFaction.PLAYER)
		{
			// Player units use manual targeting that avoids world collisions, paired with the
			// shared auto-targeting behaviour.
			aiController.TargetingBehaviour = new ManualTargetingBehaviour(TargetingBehaviour.ETargetRequirement.AvoidWorldCollision, PlayerAutoTargetingBehaviour);
		}
		else
		{
			// The behaviour name is parsed ignoring case; a name with no matching enum value makes
			// Enum.Parse throw.
			aiController.TargetingBehaviour = AvailableTargetingBehaviours.Get((AvailableTargetingBehaviours.EBehaviourType)Enum.Parse(typeof(AvailableTargetingBehaviours.EBehaviourType), unitDefinition.m_Class.m_EnemyTargetingBehaviour, true));
		}
		// The AI controller is moved to the unit's centre, and the TurretManager is added to that
		// object.
		aiController.transform.position = a_Unit.CenterOfObject;
		
		GameObject weaponPrefab = (GameObject)Resources.Load(unitDefinition.m_Weapon, typeof(GameObject));
		if (weaponPrefab == null)
		{
			Debug.LogError("The weapon " + unitDefinition.m_Weapon + " was not found!");
			return null;
		}
		TurretManager turretManager = aiController.gameObject.AddComponent<TurretManager>();
		TurretManager.TurretsDefinition turretData = new TurretManager.TurretsDefinition();
		
		// DPS comes from the leveled AvailableUnit; the other turret stats come straight from the
		// definition.
		turretData.m_DPS = a_Unit.AvailableUnit.DPS;
		
		turretData.m_RateOfFire = unitDefinition.m_RateOfFire;
		turretData.m_TargetingSpeed = unitDefinition.m_TargetingSpeed;
		turretData.m_ProjectileSpeed = unitDefinition.m_ProjectileSpeed;
		turretData.m_ProjectileSplashRadius = unitDefinition.m_ProjectileSplashRadius;
		turretData.m_MinRange = unitDefinition.m_MinRange;
		turretData.m_MaxRange = unitDefinition.m_MaxRange;
		
		// Turrets are mounted on the model's transform and use the Turret component on the weapon
		// prefab's root.
		turretManager.Init(a_UnitModel.transform, weaponPrefab.GetComponent<Turret>(), turretData, faction);
		
		return turretManager;
	}

	public static IEnumerator CreateUnitModel(AvailableUnit a_Unit, Unit.EFaction a_Faction, Action<GameObject> a_Finished, Vector3 a_Position, Quaternion a_Rotation, PlayerBase.EUsage a_Usage = PlayerBase.EUsage.AttackMode)
	{
		GameData.UnitDefinition def = a_Unit.m_UnitDefinition;
		AssetManager.AssetLoader<GameObject> modelLoader;
		yield return AssetManager.GetInstance().LoadAsset<GameObject>(
			def.m_Model, out modelLoader);

		// Placed in world space at the given pose; CreateUnitBase later passes it to
		// Unit.AttachModel.
		GameObject modelInstance = (GameObject)Object.Instantiate(modelLoader.Result, a_Position, a_Rotation);
		
		// Models with no color texture keep their prefab materials and skip all texture and cache
		// work.
		if (!string.IsNullOrEmpty(def.m_TextureColor))
		{
			string textureFailedToLoadName = string.Empty;

			string decalTextureName = string.IsNullOrEmpty(def.m_DecalTexture) ? m_BlackTexture : def.m_DecalTexture;

			AssetManager.AssetLoader<Texture2D> textureLoader;
			
			yield return AssetManager.GetInstance().LoadAsset<Texture2D>(
				def.m_TextureColor, out textureLoader);
			Texture2D baseTexture = textureLoader.Result;
			
			yield return AssetManager.GetInstance().LoadAsset<Texture2D>(
				decalTextureName, out textureLoader);
			Texture2D decalTexture = textureLoader.Result;
			
			// Failed loads are logged together, but the model is still built with any null
			// textures.
			if (baseTexture == null)
			{
				textureFailedToLoadName += def.m_TextureColor + " ";
			}
			
			if (decalTexture == null)
			{
				textureFailedToLoadName += decalTextureName;
			}

			if (!string.IsNullOrEmpty(textureFailedToLoadName))
			{
				Debug.LogError("UnitCreator.CreateUnitModel(): Unable to load textures " + textureFailedToLoadName);
			}
			
			Renderer[] meshRenderers = modelInstance.GetComponentsInChildren<Renderer>();
			Material material = null;
			FactionTexturePair pair = new FactionTexturePair(baseTexture, decalTexture, a_Faction);
			// EditorMode always builds a fresh material. AttackMode reuses the cached material for
			// the same pair, or caches a new one. Any other usage builds fresh materials without
			// caching them. The dictionary count added to the name helps tell materials with the
			// same textures apart.
			if (a_Usage == PlayerBase.EUsage.EditorMode || !m_UsedMaterials.TryGetValue(pair, out material))
			{
				material = new Material(Shader.Find(m_VehicleShaderName));
				material.name = (baseTexture != null ? baseTexture.name : string.Empty) + "_" + (decalTexture != null ? decalTexture.name : string.Empty) + m_UsedMaterials.Count;
				if (a_Usage == PlayerBase.EUsage.AttackMode)
				{
					m_UsedMaterials.Add(pair, material);
				}
			}
			
			foreach (Renderer meshRenderer in meshRenderers)
			{
				// Only renderers tagged as vehicle parts get the shared material. Each one first
				// copies its own shader and properties into it, so the material ends up with the
				// last matching renderer's settings.
				if (meshRenderer.tag == Layers.GetTagName(Layers.TagName.VehiclePart))
				{
					material.shader = meshRenderer.sharedMaterial.shader;
					material.CopyPropertiesFromMaterial(meshRenderer.sharedMaterial);
					meshRenderer.sharedMaterial = material;

					// MaterialAnimation is told to find its material again after the swap.
					MaterialAnimation vehicleHighlight = modelInstance.GetComponentInChildren<MaterialAnimation>();
					if (vehicleHighlight != null)
					{
						vehicleHighlight.FindMaterial();
					}
				}
			}

			// The textures are set after the copies, so they replace any textures copied from the
			// prefab's materials.
			material.mainTexture = baseTexture;
			material.SetTexture("_DecalTex", decalTexture);
		}

		// Unlike CreateUnit and CreateBoss, this calls a_Finished without a null check.
		a_Finished(modelInstance);		
	}
}
