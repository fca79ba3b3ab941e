/*
 * Fills many fields of the logged-in player's data and writes them to Player.xml under m_DataPath.
 * It then calls Restart and logs in offline again so the file is read back, and compares field by
 * field. Other tests cover a tutorial-only save, unreadable files that fall back to the initial
 * player or the server's player, and an exception thrown in the login callback that must not lose
 * the saved data.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's local save (Player.SaveToLocalXML, read back by the offline login through
/// LoadLocalDataFromXML) and the tutorial save (TutorialV1, used when the server holds no tutorial progress).
/// </summary>
public class SaveTests : GameTestBase
{
	[Fact]
	public void SavedPlayerComesBackOnTheNextStart()
	{
		Player player = LogInOffline();
		PlayerData data = player.Data;
		data.m_Name = "Tester";
		data.m_Credits = 4321;
		data.m_Coins = 77;
		// SetRank sets rank and experience together; both are checked at 544.
		data.SetRank(3, 120);
		data.m_MissionMedals = 0x1B;
		data.m_TutorialMask = Player.ETutorialStages.CoreGame | Player.ETutorialStages.Fuel;
		data.m_GuidesMask = Player.EGuides.MainTutorial | Player.EGuides.Evolution;
		data.m_DisabledNotifications = Player.ENotificationTypes.Fuel | Player.ENotificationTypes.Social;
		GameData.UnitDefinition unit;
		GameData.FindUnitDefinitionForUnitID(401, out unit);
		// Uses a free slot so no existing unit is overwritten; the slot number is compared on
		// reload.
		int slot = player.GetFreeUnitIndices(1)[0];
		data.m_AvailableUnits[slot] = new AvailableUnit(unit, 500, 7, 9, slot);
		StructurePlacement silo = new StructurePlacement(GameData.EStructureType.Silo);
		silo.Position = new IntVector2(4, 2);
		data.m_Districts[0].m_Structures.Add(silo);
		// The generator's start lies 90 s before now, so the reload check expects about 90 s.
		data.m_Districts[0].CreateAndAddSteelGenerator(silo.m_StructureID, player.NowUTC.AddSeconds(-90));

		// The save is written for the current server's ID, so the offline login after Restart
		// finds it.
		player.SaveToLocalXML(ServerAPI.Get().ServerID);
		Assert.True(File.Exists(Path.Combine(m_DataPath, "Player.xml")));
		Restart();
		PlayerData loaded = LogInOffline().Data;

		Assert.Equal("Tester", loaded.m_Name);
		Assert.Equal(new[] { 4321, 77, 3, 120 }, new[] { loaded.m_Credits, loaded.m_Coins, loaded.m_Rank, loaded.m_Experience });
		Assert.Equal(0x1B, loaded.m_MissionMedals);
		Assert.Equal(data.m_TutorialMask, loaded.m_TutorialMask);
		Assert.Equal(data.m_GuidesMask, loaded.m_GuidesMask);
		Assert.Equal(data.m_DisabledNotifications, loaded.m_DisabledNotifications);
		// This field is not set here; the check only shows it round-trips.
		Assert.Equal(data.m_DestructiblePresetIDs, loaded.m_DestructiblePresetIDs);
		AvailableUnit reloaded = loaded.m_AvailableUnits[slot];
		Assert.Equal(new[] { 401, 500, 7, 9, slot }, new[] { reloaded.m_UnitDefinition.m_UnitID, reloaded.UnitPoints, reloaded.DPSBonus, reloaded.HealthBonus, reloaded.m_SlotID });
		// The unit already in slot 0 is kept beside the new one.
		Assert.Equal(data.m_AvailableUnits[0].m_UnitDefinition, loaded.m_AvailableUnits[0].m_UnitDefinition);
		DistrictData district = loaded.m_Districts[0];
		// The silo was appended last and is read back at index 3 of 4, so structure order survives
		// the save.
		Assert.Equal(4, district.m_Structures.Count);
		Assert.Equal(new IntVector2(4, 2), district.m_Structures[3].Position);
		Assert.Equal(GameData.EStructureType.Silo, district.m_Structures[3].StructureType);
		// The silo's production is kept as elapsed seconds: still about 90 s after the restart.
		double steelSeconds;
		Assert.True(district.GetSteelGenerator(silo.m_StructureID).TryGetSteelSeconds(out steelSeconds));
		// The 3 s margin covers the time the save and the restart take.
		Assert.InRange(steelSeconds, 90, 93);
	}

	[Fact]
	public void TutorialStagesComeBackFromTheTutorialSave()
	{
		Player player = LogInOffline();
		// Completing stages writes only the tutorial save; the asserts below show Player.xml is
		// not written.
		player.CompleteTutorialStage(Player.ETutorialStages.TutorialStart);
		player.CompleteTutorialStage(Player.ETutorialStages.CoreGame);
		Assert.True(File.Exists(Path.Combine(m_DataPath, "TutorialV1.xml")));
		Assert.False(File.Exists(Path.Combine(m_DataPath, "Player.xml")));

		Restart();
		player = LogInOffline();

		Assert.True(player.IsTutorialStageCompleted(Player.ETutorialStages.CoreGame));
		Assert.False(player.IsTutorialStageCompleted(Player.ETutorialStages.Fuel));
		// Fuel was never completed, so the tutorial as a whole is not done.
		Assert.False(player.IsTutorialCompleted());
	}

	[Fact]
	public void UnreadableSaveStartsFromTheInitialPlayer()
	{
		// Malformed XML (unclosed root, non-numeric rank), so loading fails and the initial player
		// data is used.
		File.WriteAllText(Path.Combine(m_DataPath, "Player.xml"), "<PlayerData><Rank>not a number</Rank>");

		Player player = LogInOffline();

		Assert.Equal(GameData.InitialPlayerData.m_Credits, player.Credits);
		Assert.Equal(GameData.InitialPlayerData.m_Rank, player.Rank);
		Assert.Equal(0, (int)player.Data.m_TutorialMask);
	}

	[Fact]
	public void AnErrorAfterTheOfflineLoginKeepsTheSavedPlayer()
	{
		Player player = LogInOffline();
		player.Data.m_Credits = 4321;
		player.SaveToLocalXML(ServerAPI.Get().ServerID);
		Restart();

		StartOffline();
		int logins = 0;
		// The first step after the login fails, as a scene load or a popup may.
		Player.Get().LogIn(null, () => { logins++; throw new InvalidOperationException("after login"); }, null);
		RunUntil(() => logins > 0);
		Engine.Tick();

		Assert.Equal(1, logins);
		Assert.Equal(4321, Player.Get().Credits);
	}

	[Fact]
	public void UnreadableTutorialSaveLeavesTheServersPlayer()
	{
		// The same malformed content, this time in the tutorial save.
		File.WriteAllText(Path.Combine(m_DataPath, "TutorialV1.xml"), "<PlayerData><Rank>not a number</Rank>");

		// The unreadable tutorial save is left aside and the login goes on with the server's player.
		Player player = LogInOffline();

		Assert.Equal(GameData.InitialPlayerData.m_Credits, player.Credits);
		Assert.Equal(0, (int)player.Data.m_TutorialMask);
	}
}
