using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Steel production (SteelGenerator on the shipped silo definitions and Player.NowUTC) and collecting a
/// silo as BaseEditor.CollectGeneratedSteel does on its PlayerData copy, then the base sync that reports it.
/// </summary>
public class SteelTests : HQTestBase
{
	[Fact]
	public void SiloGeneratesSteelFromElapsedTimeUpToCapacity()
	{
		LogInWithBase();
		GameData.StructureDefinition silo = Definition(GameData.EStructureType.Silo);
		StructurePlacement placement = new StructurePlacement(GameData.EStructureType.Silo);
		int seconds = 4 * silo.m_SecondsPerSteel + 6;
		SteelGenerator generator = new SteelGenerator(seconds);

		Assert.Equal(4, generator.GetGeneratedSteel(placement));
		int emptied = 0;
		generator.GeneratorEmptied += a_Steel => emptied = a_Steel;
		Assert.Equal(4, generator.GetGeneratedSteelAndReset(placement));
		Assert.Equal(4, emptied);
		double left;
		Assert.True(generator.TryGetSteelSeconds(out left));
		Assert.Equal(6.0, left, 3);
		Assert.Equal(0, generator.GetGeneratedSteel(placement));
		SteelGenerator.SteelCollection collection = Assert.Single(generator.GetSteelCollections());
		Assert.Equal(4, collection.SteelCollected);
		Assert.Equal(Player.Get().NowUTC, collection.CollectionTime);

		// A full silo gives its capacity and keeps only the part of a second beyond it.
		SteelGenerator full = new SteelGenerator(silo.m_Capacity * silo.m_SecondsPerSteel * 3);
		Assert.Equal(silo.m_Capacity, full.GetGeneratedSteelAndReset(placement));
		Assert.True(full.TryGetSteelSeconds(out left));
		Assert.Equal(0.0, left, 3);

		// A higher level fills faster, and a generator made from a save is capped at capacity.
		StructurePlacement level2 = placement;
		level2.Level = 2;
		Assert.True(new SteelGenerator(seconds).GetGeneratedSteel(level2) > 4);
		DistrictData district = new DistrictData();
		district.m_Structures.Add(placement);
		DateTime now = Player.Get().NowUTC;
		district.CreateAndAddSteelGenerator(placement.m_StructureID, now.AddDays(-10), now);
		Assert.True(district.GetSteelGenerator(placement.m_StructureID).TryGetSteelSeconds(out left));
		Assert.Equal(silo.m_Capacity * silo.m_SecondsPerSteel, left, 3);

		// Saved with the player clock not valid (no player, as on a restart), the silo keeps its seconds by the system clock.
		Player.DestroyInstance();
		Assert.InRange(Assert.Single(district.SteelGeneratorsArray).m_SteelSeconds, silo.m_Capacity * silo.m_SecondsPerSteel - 60, silo.m_Capacity * silo.m_SecondsPerSteel + 60);
	}

	[Fact]
	public void CollectingASiloAddsCreditsAndTheSyncReportsIt()
	{
		Player player = LogInWithBase();
		PlayerData copy = new PlayerData(player.Data);
		GameData.StructureDefinition silo = Definition(GameData.EStructureType.Silo);
		IntVector2 position = FreePosition(copy, silo);
		uint siloID = copy.AddStructure(0, silo, position);
		DateTime? generationStart;
		RequiredUpdate(copy, out generationStart);
		// BaseEditor.OnStructureBuildOrUpgradeCompleted: the silo's generator starts at the server's time.
		Assert.Equal(player.NowUTC, generationStart.Value);
		copy.m_Districts[0].CreateAndAddSteelGenerator(siloID, generationStart.Value.AddSeconds(-10 * silo.m_SecondsPerSteel));
		player.Data.m_Districts[0].CreateSteelGeneratorCopy(siloID, copy.m_Districts[0].GetSteelGenerator(siloID));
		int credits = copy.m_Credits;

		// BaseEditor.CollectGeneratedSteel.
		int steel = copy.m_Districts[0].GetGeneratedSteelAndReset(siloID);
		copy.m_Credits = Math.Min(copy.m_Credits + steel, copy.m_MaxCredits);
		Assert.Equal(10, steel);
		Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> collections = copy.GetUnprocessedSteelCollections();
		Assert.Single(collections[new SteelGeneratorID(0, siloID)]);

		// BaseEditor.NonCriticalUpdateBase.
		bool synced = false;
		Assert.True(player.UpdateBase(copy, collections, a_Challenges => synced = true));
		copy.RemoveProcessedSteelCollections(collections);
		RunUntil(() => synced);
		Assert.Equal(credits + 10, player.Data.m_Credits);
		Assert.Empty(player.Data.m_Districts[0].GetSteelGenerator(siloID).GetSteelCollections());
		Assert.Empty(copy.m_Districts[0].GetSteelGenerator(siloID).GetSteelCollections());
		Assert.Contains("<Credits>" + (credits + 10) + "</Credits>", System.IO.File.ReadAllText(SaveFile));
		// Nothing more to send.
		Assert.False(player.UpdateBase(copy, copy.GetUnprocessedSteelCollections(), null));
	}

	private static IntVector2 FreePosition(PlayerData a_Data, GameData.StructureDefinition a_Definition)
	{
		DistrictGrid grid = DistrictGridDeserializer.DeserializeFromCsvFile((UnityEngine.TextAsset)UnityEngine.Resources.Load("Districts/District0"));
		Grid<object> filled = new Grid<object>(grid.Width, grid.Height);
		foreach (StructurePlacement placement in a_Data.m_Districts[0].m_Structures)
		{
			GameData.StructureDefinition definition = Definition(placement.StructureType, placement.Level);
			for (int x = 0; x < definition.m_StructureWidth; x++)
			{
				for (int y = 0; y < definition.m_StructureHeight; y++)
				{
					filled.Tiles[placement.Position.x + x, placement.Position.y + y] = placement;
				}
			}
		}
		IntVector2 position;
		Assert.True(BaseEditorFunctions.FindFirstValidPosition(grid, filled, a_Definition, out position));
		return position;
	}
}
