/*
 * Holds the active player base and builds it from saved PlayerData: first the headquarters prefab
 * for the unlock level, then each district in array order, with index 0 being the HQ district.
 * LoadPlayerBase starts a coroutine that loads districts one after another. Each district gets its
 * destructible presets and, if unlocked, its saved structures, units and silo links, waiting on
 * every structure's own coroutine. When all districts are done, OnPlayerBaseLoaded fires once and
 * its subscribers are cleared. Static helpers turn a destructible preset, minus removed entries,
 * into structure placements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static GameData;
using UnityEngine;

public class PlayerBase : MonoBehaviour
{
	[SerializeField] private District[]   m_Districts;
	[SerializeField] private GameObject[] m_HeadQuarterLevelPrefabs;
	[SerializeField] private Transform    m_HQSocket;
    [SerializeField] private Transform[]  m_HQTurretSockets;

	[SerializeField] private Vector3      m_BaseCenter;
	[SerializeField] private Vector2      m_BaseBorderHard;
	[SerializeField] private float        m_BaseBorderSoftZ;
	[SerializeField] private float        m_NextDistrictOffset;

    [SerializeField] private string       m_MainLightName;

	private PlayerData               m_PlayerData;
	private List<DistrictData>       m_DistrictsData;

	private GameObject               m_HeadQuarters;
	public District        HQDistrict      { get { return m_Districts[0]; } }
	public District[]      Districts       { get { return m_Districts; } }
	public Transform[]    HQTurretSockets { get { return m_HQTurretSockets; } }
	public Transform      HQSocket        { get { return m_HQSocket; } }
	public int             DistrictsTotalExcludingHQ { get { return m_Districts.Length - 1; } }
	public int             DistrictsTotalIncludingHQ { get { return m_Districts.Length; } }
	/// <summary>
	/// The saved district list is counted minus one for the HQ, so a list with a single entry gives
	/// 0.
	/// </summary>
	public int             DistrictsUnlocked         { get { return m_DistrictsData.Count-1; } }

	public enum EUsage
	{
		AttackMode = 0,
		EditorMode,
	}

	public Vector2 BaseCenter { get{ return m_BaseCenter; } }
	public float BaseBorderSoftZ { get{ return m_BaseBorderSoftZ; } }
	public Vector2 BaseBorderHard { get{ return m_BaseBorderHard; } }

	public float NextDistrictOffset { get{ return m_NextDistrictOffset; } }

	public static event Action<EUsage> OnPlayerBaseLoaded;

	/// <summary>
	/// Set by the most recent Awake and cleared in OnDestroy, so GetPlayerBase returns null before
	/// any base wakes and after it is destroyed.
	/// </summary>
	static PlayerBase m_BaseInstance = null;

	public static PlayerBase GetPlayerBase()
	{
		return m_BaseInstance;
	}

	public static bool TryGetPlayerBase(out PlayerBase a_PlayerBase)
	{
		a_PlayerBase = m_BaseInstance;
		return a_PlayerBase != null;
	}

	void Awake()
	{
		m_BaseInstance = this;
		for (int i = 0; i < m_Districts.Length; ++i)
		{
			m_Districts[i].Init(i);
		}
		LightingUtils.GetAndSetMainLightOnShaders(m_MainLightName);
	}


	void OnDestroy()
	{
		m_BaseInstance        = null;
		// Dropping the handlers means the static event no longer holds references to listeners of
		// a destroyed base.
		OnPlayerBaseLoaded    = null;
	}


	public Coroutine LoadPlayerBase(PlayerData a_PlayerData, PlayerBase.EUsage a_Usage)
	{
		return StartCoroutine( LoadPlayerBaseCoroutine(a_PlayerData, a_Usage) );
	}


    void DestroyHeadquarters()
    {
		Destroy(m_HeadQuarters);
        m_HeadQuarters = null;
    }


    void CreateHeadquarters(int a_DistrictsUnlocked)
	{
		// The prefab list is indexed by the number of unlocked districts (2 unlocked picks entry
		// 2), so it needs one more entry than the highest count.
		GameObject prefab = m_HeadQuarterLevelPrefabs[a_DistrictsUnlocked];
        m_HeadQuarters = Instantiate(prefab) as GameObject;
		// Parenting the HQ and then resetting its local transform places it exactly on the socket.
		m_HeadQuarters.transform.parent = m_HQSocket.transform;
		m_HeadQuarters.transform.localPosition = Vector3.zero;
		m_HeadQuarters.transform.localScale = Vector3.one;
		m_HeadQuarters.transform.localRotation = Quaternion.identity;
	}


    public void UpdateHeadquarters(int a_NewLevel)
    {
        // Unity destroys the old object at the end of the frame, so the old and new HQ exist
        // together until then.
        DestroyHeadquarters();
        CreateHeadquarters(a_NewLevel);
    }


	IEnumerator LoadDistrictCoroutine(District a_District, EUsage a_Usage)
	{
		int districtID = a_District.ID;
		District district = m_Districts[districtID];

		// Example: with 2 unlocked, IDs 0 to 2 load as unlocked and ID 3 loads as locked.
		bool isDistrictUnlocked = DistrictsUnlocked >= district.ID;
		district.InitVisuals(a_Usage, !isDistrictUnlocked);

		List<int> removedDestructibles = new List<int>();
		if (isDistrictUnlocked)
		{
			// Removed destructibles come from saved data only for unlocked districts, so locked
			// ones show the full preset.
			removedDestructibles = m_DistrictsData[districtID].m_RemovedDestructibleIndices;
		}

		//add presets
		List<StructurePlacement> destructiblePlacementList = GetDestructibleStructures(m_PlayerData.GetDestructiblePresetID(districtID), districtID, removedDestructibles);
		
		foreach (StructurePlacement destructiblePlacement in destructiblePlacementList)
		{
			Structure structure = null;
			// AddStructure hands back the new structure through the callback, and waiting on its
			// coroutine ensures the structure is set before it is used below.
			yield return StartCoroutine( district.AddStructure(destructiblePlacement, a_Usage, ((a_Structure) => { structure = a_Structure; })) );

			StructureDestructible destructible = structure as StructureDestructible;
			// Destructibles in locked districts show their locked prefab.
			destructible.SetVisuals(isDistrictUnlocked ? StructureDestructible.EVisuals.Unlocked : StructureDestructible.EVisuals.Locked);
		}

		
		yield return null;
		if (isDistrictUnlocked)
		{
			DistrictData districtData = m_PlayerData.m_Districts[districtID];

			//add structures
			foreach (var structurePlacement in districtData.m_Structures)
			{
				Structure structInstance = null;
				yield return StartCoroutine( district.AddStructure(structurePlacement, a_Usage, (a_Structure => { structInstance = a_Structure; })) );
				
				//units
				if (structInstance.Definition.m_StructureType == EStructureType.UnitSlot)
				{
					StructureUnitSlot structureUnitSlot = structInstance as StructureUnitSlot;
					UnitSlot	  unitSlot				= structureUnitSlot.UnitSlot;
					// The available units list is indexed by slot ID, and a null entry leaves the
					// slot empty.
					AvailableUnit unitToSpawn			= m_PlayerData.m_AvailableUnits[unitSlot.SlotID];
					if (unitToSpawn != null)
					{
						// Attack mode fully initialises the slot with its unit, while other usage
						// only spawns the unit's model.
						if (a_Usage == EUsage.AttackMode)
						{
							yield return StartCoroutine(unitSlot.Init(unitToSpawn));
						}
						else
						{
							yield return unitSlot.SpawnUnitModel(unitToSpawn, false);
						}
					}
				}
				else if (structInstance.Definition.m_StructureType == EStructureType.Silo)
				{
					SteelGeneratorVisuals steelGenVis = structInstance.GetComponentInChildren<SteelGeneratorVisuals>();
					if (steelGenVis != null)
					{
						uint structureId = structurePlacement.m_StructureID;
						// A silo with no saved steel generator for its ID is not linked.
						if (districtData.m_SteelGenerators.ContainsKey(structureId))
						{
                            steelGenVis.LinkToSteelGenerator(districtData.m_SteelGenerators[structureId]);
						}
					}
				}

				// A frame is yielded after each structure, spreading the load over several frames.
				yield return null;
			}
		}
	}


	IEnumerator LoadPlayerBaseCoroutine(PlayerData a_PlayerData, EUsage a_Usage)
	{
		m_PlayerData = a_PlayerData;
		m_DistrictsData = m_PlayerData.m_Districts;

        CreateHeadquarters(DistrictsUnlocked);

		// create districts
		foreach (District district in m_Districts)
		{
			yield return StartCoroutine( LoadDistrictCoroutine(district, a_Usage) );
		}

		// The event is cleared after firing, so each subscriber runs at most once and must
		// subscribe again to hear a later load.
		if (OnPlayerBaseLoaded != null)
		{
            OnPlayerBaseLoaded(a_Usage);
			OnPlayerBaseLoaded = null;
		}
	}


    public void SetRaidDistrictData(RaidDistricts a_RaidDistricts)
    {
		// Generator entries map to districts by position, starting at the HQ; structures that are
		// not found or are not silos are skipped.
		for (int index = 0; index < a_RaidDistricts.DistrictGenerators.Count; ++index)
		{
			District          district  = m_Districts[index];
			GeneratorCredits  genCredit = a_RaidDistricts.DistrictGenerators[index];

            foreach (KeyValuePair<uint, int> structureIdCreditsPair in genCredit.StructureIdToCredits)
			{
				Structure         struc;
				if (district.FindStructure(structureIdCreditsPair.Key, out struc) &&
					struc.Definition.m_StructureType == EStructureType.Silo)
				{
					StructureSilo silo = struc as StructureSilo;
					silo.StoredCredits = structureIdCreditsPair.Value;
				}
			}
		}
    }


	public StructureUnitSlot GetStructureUnitSlot(int a_UnitSlotID)
	{
        // A negative district index yields null; otherwise the first unit slot structure with a
        // matching slot ID is returned, or null if none matches.
        int districtIndex = BaseEditorFunctions.GetDistrictForSlot(a_UnitSlotID);
        if (districtIndex >= 0)
        {
            District district = m_Districts[districtIndex];
            return district.Structures.Find(x => x.Placement.StructureType == EStructureType.UnitSlot && (x as StructureUnitSlot).UnitSlot.SlotID == a_UnitSlotID) as StructureUnitSlot;
        }
		return null;
	}


	public static List<StructurePlacement> GetDestructibleStructures(int a_DestructiblePresetID, int a_DistrictID)
	{
		// This overload passes no removed indices, so every placement of the preset is returned.
		return GetDestructibleStructures(a_DestructiblePresetID, a_DistrictID, new List<int>());
	}

	public static List<StructurePlacement> GetDestructibleStructures(int a_DestructiblePresetID, int a_DistrictID, List<int> a_RemovedDestructibleIndices)
	{
		List<StructurePlacement> destructableStructures = new List<StructurePlacement>();
		
		//add presets
		DestructiblePreset preset = GameData.FindDestructiblePreset(a_DestructiblePresetID, a_DistrictID);
        // If no preset matches, the returned list is empty.
        if (preset != null)
		{
			List<int> destructibleIndexList = GetDestructibleIndexList(preset, a_RemovedDestructibleIndices);
			
			foreach (int placementIndex in destructibleIndexList)
			{
				DestructiblePlacement destructiblePlacement = preset.Placements[placementIndex];
					
				StructurePlacement structurePlacement = new StructurePlacement(GameData.EStructureType.Destructible);
				structurePlacement.Position = new IntVector2(destructiblePlacement.X, destructiblePlacement.Y);
				structurePlacement.Level	= destructiblePlacement.Level;
				// Index keeps the placement's position in the preset rather than in this list, so
				// it matches the indices used in removed lists.
				structurePlacement.Index	= placementIndex;
				destructableStructures.Add(structurePlacement);
			}
		}

		return destructableStructures;
	}


	private static List<int> GetDestructibleIndexList(DestructiblePreset a_Preset, List<int> a_RemovedDestructibleIndices)
	{
		List<int> destructibleIndices = new List<int>();
		
		//add presets
        if (a_Preset != null)
        {
            // Example: 5 placements with 1 and 3 removed give 0, 2 and 4.
            for (int index = 0; index < a_Preset.Placements.Count; ++index)
            {
                if (!a_RemovedDestructibleIndices.Contains(index)) {
					destructibleIndices.Add(index);
                }
            }
        }

		return destructibleIndices;
	}
}
