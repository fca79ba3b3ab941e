/*
 * Holds one district's saved state: its placed structures, the indices of removed destructibles, a
 * destructible preset id and one steel generator per structure id. XML serialization goes through
 * the array properties, because the List and Dictionary fields are marked XmlIgnore. Generators
 * are saved as whole seconds of generation so far and are rebuilt on load against the current
 * time. Building a generator looks up its structure's definition, so m_Structures must already
 * hold that structure before any generator is added, and that includes the SteelGenerators setter
 * during deserialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[XmlType(TypeName = "District")]
public sealed class DistrictData
{
	public DistrictData()
	{
		m_Structures            = new List<StructurePlacement>();
		m_RemovedDestructibleIndices = new List<int>();
		m_SteelGenerators            = new Dictionary<uint, SteelGenerator>();
	}

	/// <summary>
	/// Makes a copy whose lists and dictionary are new, so adding or removing entries in the copy
	/// leaves the source alone. Each generator is copied with the SteelGenerator copy constructor,
	/// which keeps its start time and collection history.
	/// </summary>
	public DistrictData(DistrictData a_DistrictData)
	{
		m_DistrictID        = a_DistrictData.m_DistrictID;
		m_Structures        = new List<StructurePlacement>(a_DistrictData.m_Structures);
		m_DestructiblePresetID       = a_DistrictData.m_DestructiblePresetID;
		m_RemovedDestructibleIndices = new List<int>(a_DistrictData.m_RemovedDestructibleIndices);

		m_SteelGenerators = new Dictionary<uint, SteelGenerator>();
		foreach (KeyValuePair<uint, SteelGenerator> idGeneratorPair in a_DistrictData.m_SteelGenerators)
		{
			m_SteelGenerators.Add(idGeneratorPair.Key, new SteelGenerator(idGeneratorPair.Value));
		}
	}

	[XmlElement("DistrictID")] public int m_DistrictID;

	[XmlArray("Structures")]
	public StructurePlacement[] StructuresArray
	{
		get
		{
			// Returns a fresh array, so writing to the returned array does not change
			// m_Structures.
			return m_Structures.ToArray();
		}
		set
		{
			m_Structures = new List<StructurePlacement>(value);
		}
	}

	[XmlIgnore] public List<StructurePlacement> m_Structures;

	[XmlArray("RemovedDestructibleIndices")]
	public int[] RemovedDestructibleIndicesArray
	{
		get
		{
			return m_RemovedDestructibleIndices.ToArray();
		}
		set
		{
			m_RemovedDestructibleIndices = new List<int>(value);
		}
	}

	[XmlIgnore] public List<int> m_RemovedDestructibleIndices;

	[XmlArray("SteelGenerators")]
	public SerializedSteelGenerator[] SteelGeneratorsArray
	{
		get
		{
			// Saves each generator as the whole seconds elapsed since its generation start, with
			// the fraction dropped, so 125.7 seconds is written as 125.
			var serializedGenerators = new SerializedSteelGenerator[m_SteelGenerators.Count];
			int index = 0;

			foreach (KeyValuePair<uint, SteelGenerator> idGeneratorPair in m_SteelGenerators)
			{
				double steelSeconds;
				if (!idGeneratorPair.Value.TryGetSteelSeconds(out steelSeconds))
				{
					// Fall back to the system clock when the player clock is invalid, as the setter does
					steelSeconds = (System.DateTime.UtcNow - idGeneratorPair.Value.GenerationStartTime).TotalSeconds;
				}

				serializedGenerators[index++] = new SerializedSteelGenerator
				(
					idGeneratorPair.Key,
					Mathf.FloorToInt((float)steelSeconds)
				);
			}

			return serializedGenerators;
		}
		set
		{
			System.DateTime nowUTC;
			// The setter uses one reference time for every generator, so generators saved together
			// keep their relative ages.
			bool isTimeValid = Player.TryGetValidNowUTC(out nowUTC);

			if (!isTimeValid)
			{
				// Fall back to the system clock when the player clock is invalid
				nowUTC = System.DateTime.UtcNow;
			}

			foreach (var serializedGenerator in value)
			{
				// The saved seconds are turned back into a start time before now.
				// CreateAndAddSteelGenerator then caps them at capacity: with capacity 10 and 60
				// seconds per steel the cap is 600 seconds, so a saved 900 gives a start of now
				// minus 600.
				System.DateTime saveTime = nowUTC - System.TimeSpan.FromSeconds(serializedGenerator.m_SteelSeconds);
				CreateAndAddSteelGenerator(serializedGenerator.m_StructureId, saveTime, nowUTC);
			}
		}
	}

	public void SetDestructiblePresetID(int a_DestructiblePresetID)
	{
		m_DestructiblePresetID = a_DestructiblePresetID;
	}

	public SteelGenerator CreateAndAddSteelGenerator(uint a_StructureId)
	{
		// Zero seconds puts the generation start at the player's current time, so the generator
		// begins empty. Dictionary.Add throws if the structure id already has a generator.
		var steelGenerator = new SteelGenerator(0);
		m_SteelGenerators.Add(a_StructureId, steelGenerator);
		return steelGenerator;
	}

	public SteelGenerator CreateAndAddSteelGenerator(uint a_StructureId, System.DateTime a_GenerationStartTime)
	{
		return CreateAndAddSteelGenerator(a_StructureId, a_GenerationStartTime, Player.Get().NowUTC);
	}

	public SteelGenerator CreateAndAddSteelGenerator(uint a_StructureId, System.DateTime a_GenerationStartTime, System.DateTime a_ReferenceTime)
	{
		// Needs the structure in m_Structures, because its type and level select the capacity and
		// the seconds per steel.
		GameData.StructureDefinition structureDefinition = this.GetStructureDefinition(a_StructureId);
		double maxSteelSeconds = structureDefinition.m_Capacity * structureDefinition.m_SecondsPerSteel;
		double startupSteelSeconds = (a_ReferenceTime - a_GenerationStartTime).TotalSeconds;
		if (startupSteelSeconds > maxSteelSeconds)
		{
			startupSteelSeconds = maxSteelSeconds;
		}

		// Fractional seconds are floored, and the generator's start is set that many seconds
		// before a_ReferenceTime.
		var steelGenerator = new SteelGenerator((int)System.Math.Floor(startupSteelSeconds), a_ReferenceTime);
		m_SteelGenerators.Add(a_StructureId, steelGenerator);
		return steelGenerator;
	}

	public void CreateSteelGeneratorCopy(uint a_StructureId, SteelGenerator a_SteelGenerator)
	{
		m_SteelGenerators.Add(a_StructureId, new SteelGenerator(a_SteelGenerator));
	}

	public void RemoveSteelGenerator(uint a_StructureId)
	{
		m_SteelGenerators.Remove(a_StructureId);
	}

	public SteelGenerator GetSteelGenerator(uint a_StructureId, bool a_VerifyStructurePresence = true)
	{
		// The indexer throws KeyNotFoundException when the structure id has no generator.
		return m_SteelGenerators[a_StructureId];
	}

	public int GetGeneratedSteelAndReset(uint a_StructureId)
	{
		SteelGenerator steelGenerator = this.GetSteelGenerator(a_StructureId);
		int index = this.GetStructureIndex(a_StructureId);
		// Passes the structure's own placement so the generator can find its level's definition
		// when it computes and collects steel.
		return steelGenerator.GetGeneratedSteelAndReset(m_Structures[index]);
	}

	public int GetStructureCount(GameData.EStructureType a_StructureType)
	{
		int count = 0;
		foreach (StructurePlacement placedStructure in m_Structures)
		{
			if (placedStructure.StructureType == a_StructureType)
			{
				count++;
			}
		}
		return count;
	}

	private GameData.StructureDefinition GetStructureDefinition(uint a_StructureId)
	{
		var index = GetStructureIndex(a_StructureId);
		GameData.StructureDefinition definition = null;
		GameData.FindValidStructureDefinition(m_Structures[index].StructureType, m_Structures[index].Level, out definition);
		return definition;
	}

	/// <summary>
	/// Linear search by structure id that returns the first match, or -1 when there is none.
	/// </summary>
	private int GetStructureIndex(uint a_StructureId)
	{
		for (int i = 0; i < m_Structures.Count; i++)
		{
			if (m_Structures[i].m_StructureID == a_StructureId)
			{
				return i;
			}
		}
		return -1;
	}

	private bool StructureIsPresent(uint a_StructureID)
	{
		return m_Structures.Exists(
            delegate (StructurePlacement a_Placement)
            {
                return a_Placement.m_StructureID == a_StructureID;
            }
        );
	}

	private int m_DestructiblePresetID;
	[XmlIgnore] public Dictionary<uint, SteelGenerator> m_SteelGenerators;
};
