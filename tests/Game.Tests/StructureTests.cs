using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J18 (lay out a player base: PlayerBase.LoadPlayerBase in a playerbase01 scene built as the scene holds it, with
/// its Districts reading the shipped CSVs and StructureCreator making the structures from their prefabs), J19
/// (select and move a structure: District Lift/Move/Place and BaseEditorFunctions.IsPositionValidForStructure) and
/// J20 (build, upgrade, clear: PlayerData.AddStructure/UpgradeStructure/DestroyDestructible + RequiredUpdateBase).
/// </summary>
public class StructureTests : HQTestBase
{
	private const BindingFlags c_Fields = BindingFlags.Instance | BindingFlags.NonPublic;

	[Fact]
	public void LoadPlayerBaseLaysOutStructuresDestructiblesAndSilos()
	{
		Player player = LogInWithBase();
		PlayerData data = new PlayerData(player.Data);
		PlayerBase playerBase = LoadScene();
		GameData.StructureDefinition silo = Definition(GameData.EStructureType.Silo);
		data.AddDistrict(PlayerFunctions.CreateUnlockedDistrictData<Structure>(1, data.GetDestructiblePresetID(1), playerBase.Districts[1].Grid, playerBase.Districts[1].GridFilled));
		uint siloID = data.AddStructure(1, silo, new IntVector2(4, 4));
		SteelGenerator generator = data.m_Districts[1].CreateAndAddSteelGenerator(siloID, player.NowUTC.AddSeconds(-silo.m_SecondsPerSteel));

		PlayerBase.EUsage? loaded = null;
		PlayerBase.OnPlayerBaseLoaded += a_Usage => loaded = a_Usage;
		playerBase.LoadPlayerBase(data, PlayerBase.EUsage.EditorMode);
		RunUntil(() => loaded.HasValue);

		Assert.Equal(1, playerBase.DistrictsUnlocked);
		Assert.Equal("HQ1(Clone)", Assert.Single(Children(playerBase.HQSocket)).name);
		District hq = playerBase.HQDistrict;
		Assert.Equal(4, hq.Structures.Count);
		StructureUnitSlot slot = (StructureUnitSlot)hq.GetStructureAtPosition(new IntVector2(1, 3));
		Assert.Equal(BaseEditorFunctions.GetUnitSlotID(0, 1), slot.UnitSlot.SlotID);
		District district1 = playerBase.Districts[1];
		List<Structure> destructibles;
		Assert.True(district1.FindStructures(GameData.EStructureType.Destructible, out destructibles));
		Assert.Equal(PlayerBase.GetDestructibleStructures(2, 1).Count, destructibles.Count);
		Assert.Same(destructibles[0], district1.GetStructureAtPosition(new IntVector2(3, 7)));
		Structure siloStructure;
		Assert.True(district1.FindStructure(siloID, out siloStructure));
		Assert.Same(siloStructure, district1.GetStructureAtPosition(new IntVector2(5, 5)));
		Assert.Equal(silo.m_HitPoints, siloStructure.UnitShielding.MaxHealth);
		// Linked to its generator: one steel made when the load started.
		Assert.InRange(((StructureSilo)siloStructure).SteelGeneratorVisuals.SecondsUntilGeneratorFull(), (silo.m_Capacity - 1) * silo.m_SecondsPerSteel - 10, (silo.m_Capacity - 1) * silo.m_SecondsPerSteel);
		Assert.Equal(district1.transform.position + new Vector3(27, 0, -27), siloStructure.transform.position);
		// Locked districts show their preset destructibles only.
		Assert.Equal(PlayerBase.GetDestructibleStructures(1, 2).Count, playerBase.Districts[2].Structures.Count);
		Assert.Same(generator, data.m_Districts[1].GetSteelGenerator(siloID));
	}

	[Fact]
	public void DestructiblePresetsSkipRemovedIndices()
	{
		LogInWithBase();
		List<StructurePlacement> all = PlayerBase.GetDestructibleStructures(1, 1);
		Assert.Equal(3, all.Count);
		Assert.Equal(new IntVector2(5, 3), all[1].Position);
		List<StructurePlacement> left = PlayerBase.GetDestructibleStructures(1, 1, new List<int> { 1, 1 });
		Assert.Equal(new[] { 0, 2 }, left.ConvertAll(a_Placement => a_Placement.Index));
		Assert.Equal(2, left[1].Level);
		Assert.Empty(PlayerBase.GetDestructibleStructures(9, 1));
	}

	/// <summary>The playerbase01 scene: PlayerBase with its five Districts (grid CSVs) and HQ level prefabs.</summary>
	private static PlayerBase LoadScene()
	{
		PlayerBase playerBase = null;
		Engine.RegisterScene(LoadLevelUtil.PlayerBaseSceneName, () =>
		{
			GameObject root = new GameObject("PlayerBase");
			playerBase = root.AddComponent<PlayerBase>();
			District[] districts = new District[5];
			GameObject[] hqPrefabs = new GameObject[5];
			for (int i = 0; i < districts.Length; i++)
			{
				GameObject go = new GameObject("District" + i);
				go.transform.parent = root.transform;
				go.transform.position = new Vector3(i * 70, 0, 0);
				districts[i] = go.AddComponent<District>();
				typeof(District).GetField("m_GridCsv", c_Fields).SetValue(districts[i], Resources.Load("Districts/District" + i));
				hqPrefabs[i] = new GameObject("HQ" + i);
				hqPrefabs[i].SetActive(false);
				hqPrefabs[i].transform.parent = root.transform;
			}
			typeof(PlayerBase).GetField("m_Districts", c_Fields).SetValue(playerBase, districts);
			typeof(PlayerBase).GetField("m_HeadQuarterLevelPrefabs", c_Fields).SetValue(playerBase, hqPrefabs);
		});
		Application.LoadLevelAdditive(LoadLevelUtil.PlayerBaseSceneName);
		return playerBase;
	}

	private static List<Transform> Children(Transform a_Parent)
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in a_Parent)
		{
			children.Add(child);
		}
		return children;
	}
}
