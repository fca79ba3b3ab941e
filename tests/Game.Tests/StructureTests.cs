/*
 * Lays out and edits a player base through the playerbase scene and PlayerData. The layout, move
 * and build tests unlock district one and edit a PlayerData copy of player.Data. They either load
 * that copy into the scene with LoadPlayerBase, waiting for OnPlayerBaseLoaded, or push it to the
 * offline server with UpdateBase or RequiredUpdate and read player.Data back. Placement rules are
 * checked directly against the District1 grid CSV with a hand-filled occupancy grid. Destructible
 * presets are checked through PlayerBase.GetDestructibleStructures, which takes a preset ID and a
 * district.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Lay out a player base (PlayerBase.LoadPlayerBase in a playerbase01 scene built as the scene holds it, with
/// its Districts reading the shipped CSVs and StructureCreator making the structures from their prefabs), select and
/// move a structure (District Lift/Move/Place and BaseEditorFunctions.IsPositionValidForStructure) and
/// build, upgrade, clear (PlayerData.AddStructure/UpgradeStructure/DestroyDestructible + RequiredUpdateBase).
/// </summary>
public class StructureTests : HQTestBase
{
	[Fact]
	public void LoadPlayerBaseLaysOutStructuresDestructiblesAndSilos()
	{
		Player player = LogInWithBase();
		UnlockDistrictOne(player);
		PlayerData data = new PlayerData(player.Data);
		PlayerBase playerBase = LoadScene();
		GameData.StructureDefinition silo = Definition(GameData.EStructureType.Silo);
		uint siloID = data.AddStructure(1, silo, new IntVector2(4, 4));
		// The generator starts one steel period before now, so the silo holds one steel when the
		// base loads.
		SteelGenerator generator = data.m_Districts[1].CreateAndAddSteelGenerator(siloID, player.NowUTC.AddSeconds(-silo.m_SecondsPerSteel));

		PlayerBase.EUsage? loaded = null;
		PlayerBase.OnPlayerBaseLoaded += a_Usage => loaded = a_Usage;
		playerBase.LoadPlayerBase(data, PlayerBase.EUsage.EditorMode);
		RunUntil(() => loaded.HasValue);
		Assert.Equal(PlayerBase.EUsage.EditorMode, loaded.Value);

		Assert.Equal(1, playerBase.DistrictsUnlocked);
		Assert.Equal("HQ1(Clone)", Assert.Single(Children(playerBase.HQSocket)).name);
		District hq = playerBase.HQDistrict;
		Assert.Equal(4, hq.Structures.Count);
		// HQ cell (1,3) holds the unit slot numbered 1 in district 0.
		StructureUnitSlot slot = (StructureUnitSlot)hq.GetStructureAtPosition(new IntVector2(1, 3));
		Assert.Equal(BaseEditorFunctions.GetUnitSlotID(0, 1), slot.UnitSlot.SlotID);
		District district1 = playerBase.Districts[1];
		List<Structure> destructibles;
		Assert.True(district1.FindStructures(GameData.EStructureType.Destructible, out destructibles));
		// District 1 shows every destructible of preset 2, since none has been removed.
		Assert.Equal(PlayerBase.GetDestructibleStructures(2, 1).Count, destructibles.Count);
		Assert.Same(destructibles[0], district1.GetStructureAtPosition(new IntVector2(3, 7)));
		Structure siloStructure;
		Assert.True(district1.FindStructure(siloID, out siloStructure));
		// The 2 by 2 silo placed at (4,4) also answers for (5,5), a cell inside its footprint.
		Assert.Same(siloStructure, district1.GetStructureAtPosition(new IntVector2(5, 5)));
		Assert.Equal(silo.m_HitPoints, siloStructure.UnitShielding.MaxHealth);
		// Linked to its generator: one steel made when the load started.
		Assert.InRange(((StructureSilo)siloStructure).SteelGeneratorVisuals.SecondsUntilGeneratorFull(), (silo.m_Capacity - 1) * silo.m_SecondsPerSteel - 10, (silo.m_Capacity - 1) * silo.m_SecondsPerSteel);
		Assert.Equal(district1.transform.position + new Vector3(27, 0, -27), siloStructure.transform.position);
		// Locked districts show their preset destructibles only.
		Assert.Equal(PlayerBase.GetDestructibleStructures(1, 2).Count, playerBase.Districts[2].Structures.Count);
		// Loading links the silo to the generator already in the data rather than replacing it.
		Assert.Same(generator, data.m_Districts[1].GetSteelGenerator(siloID));
	}

	[Fact]
	public void MovingAStructureChecksTheCellsAndSyncsTheNewPlace()
	{
		Player player = LogInWithBase();
		UnlockDistrictOne(player);
		PlayerData copy = new PlayerData(player.Data);
		PlayerBase playerBase = LoadScene();
		bool loaded = false;
		PlayerBase.OnPlayerBaseLoaded += a_Usage => loaded = true;
		playerBase.LoadPlayerBase(copy, PlayerBase.EUsage.EditorMode);
		RunUntil(() => loaded);
		District district = playerBase.Districts[1];
		Structure generator;
		Assert.True(district.FindStructure(GameData.EStructureType.Generator, out generator));
		IntVector2 start = generator.GridPosition;

		// BaseEditor.StructureMoveStart/Update/Finished: lifted, dragged over a destructible (invalid), dropped on free blocks.
		Assert.True(district.IsStructureInValidPosition(generator));
		district.LiftStructure(generator);
		// Lifting frees the structure's cells, so its start cell is empty while it is moved.
		Assert.Null(district.GetStructureAtPosition(start));
		district.MoveStructure(generator, new IntVector2(2, 6));
		// At (2,6) its footprint meets a destructible, while at (4,3) all its cells are free.
		Assert.False(district.IsStructureInValidPosition(generator));
		IntVector2 target = new IntVector2(4, 3);
		district.MoveStructure(generator, target);
		Assert.True(district.IsStructureInValidPosition(generator));
		// The scene piece returns to start while the copy's placement is set to target below, so
		// the sync checks only the data path.
		district.PlaceStructure(generator, start);
		Assert.Same(generator, district.GetStructureAtPosition(new IntVector2(5, 4)));
		int index = copy.m_Districts[1].m_Structures.FindIndex(a_Placement => a_Placement.m_StructureID == generator.Placement.m_StructureID);
		StructurePlacement placement = copy.m_Districts[1].m_Structures[index];
		placement.Position = target;
		// The changed placement is stored back at its index so that the list holds the new
		// Position.
		copy.m_Districts[1].m_Structures[index] = placement;

		bool synced = false;
		Assert.True(player.UpdateBase(copy, copy.GetUnprocessedSteelCollections(), a_Challenges => synced = true));
		RunUntil(() => synced);
		Assert.Equal(target, player.Data.m_Districts[1].m_Structures[index].Position);
	}

	[Fact]
	public void PlacementRulesFollowTileTypesBoundsAndOccupants()
	{
		LogInWithBase();
		DistrictGrid grid = DistrictGridDeserializer.DeserializeFromCsvFile((TextAsset)Resources.Load("Districts/District1"));
		Grid<object> filled = new Grid<object>(grid.Width, grid.Height);
		object occupant = new object();
		// This single occupied cell at (5,5) drives the overlap cases below.
		filled.Tiles[5, 5] = occupant;

		// At (3,3) the 2 by 2 footprint covers (3..4,3..4), clear of the occupant; at (4,4) it
		// would cover (5,5).
		Assert.True(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Silo, new IntVector2(3, 3), 2, 2));
		Assert.False(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Silo, new IntVector2(4, 4), 2, 2));
		// Naming the occupant as the one being placed lets it ignore its own cell, as when a
		// structure is moved over where it stands.
		Assert.True(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Silo, new IntVector2(4, 4), 2, 2, occupant));
		// Blocks only: not on the road rows, nor past the right or bottom edge.
		Assert.False(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Silo, new IntVector2(3, 8), 2, 2));
		// At Width - 1 a 2-wide footprint runs one column past the edge.
		Assert.False(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Silo, new IntVector2(grid.Width - 1, 3), 2, 2));
		// Roadblocks only on road; turrets anywhere.
		Assert.True(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Roadblock, new IntVector2(4, 0), 1, 1));
		Assert.False(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Roadblock, new IntVector2(4, 1), 1, 1));
		Assert.True(BaseEditorFunctions.IsPositionValidForStructure(grid, filled, GameData.EStructureType.Turret, new IntVector2(40, 40), 1, 1));
		IntVector2 near;
		Assert.True(BaseEditorFunctions.FindFirstValidPositionNearPoint(grid, filled, Definition(GameData.EStructureType.Silo), new IntVector2(5, 5), out near));
		// (5,6) is the spot found, with a footprint of (5..6,6..7) that avoids the occupant.
		Assert.Equal(new IntVector2(5, 6), near);
	}

	[Fact]
	public void BuildUpgradeAndClearArePaidAndGiveXPOnTheServer()
	{
		Player player = LogInWithBase();
		UnlockDistrictOne(player);
		PlayerData copy = new PlayerData(player.Data);
		int credits = copy.m_Credits;
		int coins = copy.m_Coins;
		int xp = player.Experience;
		GameData.StructureDefinition silo = Definition(GameData.EStructureType.Silo);
		DateTime? start;

		// BaseEditor.BuildStructure, then OnStructureBuildOrUpgradeCompleted for a silo.
		uint siloID = copy.AddStructure(1, silo, new IntVector2(4, 4));
		RankUpData rankUp = RequiredUpdate(copy, out start);
		// XP grows by a tenth of the amount spent, with integer division: a build costing C adds C
		// / 10.
		Assert.Equal(xp + silo.GetCostForDistrict(1) / 10, rankUp.NewXP);
		copy.m_Districts[1].CreateAndAddSteelGenerator(siloID, start.Value);
		player.Data.m_Districts[1].CreateSteelGeneratorCopy(siloID, copy.m_Districts[1].GetSteelGenerator(siloID));

		// BaseEditor.UpgradeStructure: paid at the next level's price; the silo's generator is swapped.
		StructurePlacement existing = copy.m_Districts[1].m_Structures.Find(a_Placement => a_Placement.m_StructureID == siloID);
		// Taken before UpgradeStructure, while the placement still has its old level.
		int upgradeCost = GameData.GetCostForUpgrade(1, existing);
		copy.UpgradeStructure(1, existing);
		rankUp = RequiredUpdate(copy, out start);
		Assert.Equal(xp + (silo.GetCostForDistrict(1) + upgradeCost) / 10, rankUp.NewXP);
		StructurePlacement upgraded = player.Data.m_Districts[1].m_Structures.Find(a_Placement => a_Placement.StructureType == GameData.EStructureType.Silo);
		Assert.Equal(2, upgraded.Level);
		// The upgraded silo's generator restarts at the server's time.
		Assert.Equal(player.NowUTC, start.Value);

		// BaseEditor.DestroyDestructibleClicked: index 0 of district 1's preset, paid at its level's price.
		StructurePlacement rubble = PlayerBase.GetDestructibleStructures(copy.GetDestructiblePresetID(1), 1)[0];
		GameData.StructureDefinition rubbleDefinition = Definition(GameData.EStructureType.Destructible, rubble.Level);
		// The preset entry's Index, not its list position, is what DestroyDestructible receives.
		copy.DestroyDestructible(1, rubble.Index, rubbleDefinition);
		rankUp = RequiredUpdate(copy, out start);
		Assert.Equal(xp + (silo.GetCostForDistrict(1) + upgradeCost + rubbleDefinition.GetCostForDistrict(1)) / 10, rankUp.NewXP);
		Assert.Equal(new[] { 0 }, player.Data.m_Districts[1].m_RemovedDestructibleIndices);
		// The steel ran out during the upgrade: the rest was paid in gold.
		Assert.True(credits < silo.GetCostForDistrict(1) + upgradeCost + rubbleDefinition.GetCostForDistrict(1));
		// The three costs exceed the starting credits, so credits end at 0 and at least one coin
		// pays the rest.
		Assert.Equal(0, player.Data.m_Credits);
		Assert.InRange(player.Data.m_Coins, 0, coins - 1);
		// The server's experience matches the NewXP it reported.
		Assert.Equal(player.Experience, rankUp.NewXP);
		Assert.Contains("<RemovedDestructibleIndices>", System.IO.File.ReadAllText(SaveFile));
	}

	[Fact]
	public void DestructiblePresetsSkipRemovedIndices()
	{
		LogInWithBase();
		List<StructurePlacement> all = PlayerBase.GetDestructibleStructures(1, 1);
		Assert.Equal(3, all.Count);
		Assert.Equal(new IntVector2(5, 3), all[1].Position);
		// The duplicate index 1 removes one entry: indices 0 and 2 remain, and left[1] is index 2
		// at level 2.
		List<StructurePlacement> left = PlayerBase.GetDestructibleStructures(1, 1, new List<int> { 1, 1 });
		Assert.Equal(new[] { 0, 2 }, left.ConvertAll(a_Placement => a_Placement.Index));
		Assert.Equal(2, left[1].Level);
		// An unknown preset gives an empty list.
		Assert.Empty(PlayerBase.GetDestructibleStructures(9, 1));
	}

	/// <summary>The playerbase01 scene: PlayerBase with its five Districts (grid CSVs) and HQ level prefabs.</summary>
	private static PlayerBase LoadScene()
	{
		PlayerBase playerBase = null;
		// playerBase is read right after LoadLevelAdditive, so this relies on the factory having
		// run by the time it returns.
		Engine.RegisterScene(LoadLevelUtil.PlayerBaseSceneName, () => playerBase = NewPlayerBase(70));
		Application.LoadLevelAdditive(LoadLevelUtil.PlayerBaseSceneName);
		return playerBase;
	}

	private static List<Transform> Children(Transform a_Parent)
	{
		List<Transform> children = new List<Transform>();
		// Enumerating a Transform yields its direct children.
		foreach (Transform child in a_Parent)
		{
			children.Add(child);
		}
		return children;
	}
}
