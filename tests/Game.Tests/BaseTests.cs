using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Sync base edits (Player.UpdateBase / RequiredUpdateBase with the BaseUpdateInput diff on the offline
/// server), unlock a district in the opened HQ (DistrictUnlocker, DistrictUnlockPopup, the unlocking sequence,
/// BaseEditor's HQ level-up and structures, Player.UnlockDistrict) and news, daily gifts and invites (Player.GetNews).
/// </summary>
public class BaseTests : HQTestBase
{
	[Fact]
	public void UpdateBaseSendsMovesAndUnitSwapsAndSavesThem()
	{
		Player player = LogInWithBase();
		PlayerData copy = new PlayerData(player.Data);
		Assert.False(player.UpdateBase(copy, copy.GetUnprocessedSteelCollections(), null));

		// What BaseEditor's StructureMoveFinished and a unit swap leave in its copy.
		StructurePlacement moved = copy.m_Districts[0].m_Structures[1];
		IntVector2 from = moved.Position;
		moved.Position = new IntVector2(from.x, from.y == 4 ? 5 : 4);
		copy.m_Districts[0].m_Structures[1] = moved;
		AvailableUnit unit3 = copy.m_AvailableUnits[3];
		copy.SwapUnitsInSlots(3, 5);

		bool done = false;
		Assert.True(player.UpdateBase(copy, copy.GetUnprocessedSteelCollections(), a_Challenges => done = true));
		RunUntil(() => done);

		Assert.Equal(moved.Position, player.Data.m_Districts[0].m_Structures[1].Position);
		Assert.Null(player.AvailableUnits[3]);
		Assert.Equal(unit3.m_UnitDefinition, player.AvailableUnits[5].m_UnitDefinition);
		Assert.Equal(5, player.AvailableUnits[5].m_SlotID);
		Assert.Contains("<Pos>" + moved.m_Pos + "</Pos>", File.ReadAllText(SaveFile));
		Assert.False(player.UpdateBase(copy, copy.GetUnprocessedSteelCollections(), null));
	}

	[Fact]
	public void RequiredUpdateGivesXPForTheFirstNewStructureOnly()
	{
		Player player = LogInWithBase();
		PlayerData copy = new PlayerData(player.Data);
		GameData.StructureDefinition wall = Definition(GameData.EStructureType.Wall);
		copy.AddStructure(0, wall, new IntVector2(0, 4));
		copy.AddStructure(0, wall, new IntVector2(1, 4));
		DateTime? start;

		RankUpData rankUp = RequiredUpdate(copy, out start);

		// One new structure per call is sent: XP for the first one; the copy (both walls, both paid) is taken.
		int xp = wall.GetCostForDistrict(0) * GameData.GameValues.SteelToXPPercentage / 100;
		Assert.Equal(xp, rankUp.NewXP);
		Assert.Equal(xp, player.Experience);
		Assert.Null(start);
		Assert.Equal(copy.m_Districts[0].m_Structures.Count, player.Data.m_Districts[0].m_Structures.Count);
		Assert.Equal(1000 - 2 * wall.GetCostForDistrict(0), player.Data.m_Credits);
		// Nothing changed: no request, a queue block instead.
		Assert.False(player.RequiredUpdateBase(new PlayerData(player.Data), null, true, null));
	}

	[Fact]
	public void UnlockingDistrictOneChecksRankThenPaysPlacesItsStructuresAndLevelsUpTheHQ()
	{
		PlayerBase playerBase = OpenHQ(string.Empty);
		Player player = Player.Get();
		// A tap on district 1's in-world button (InputManager calls it on a raycast hit) offers it; below the district's
		// rank the offer shows the rank needed.
		InWorldButton lockedButton = playerBase.Districts[1].GetComponentInChildren<InWorldButton>();
		DistrictUnlockPopup popup = m_Popups.DistrictUnlockPopup;
		lockedButton.OnClicked();
		Assert.True(popup.IsActive());
		Assert.True(Get<GameObject>(popup, "m_RankRequiredNode").activeSelf);

		player.Data.SetRank(2, 0);
		lockedButton.OnClicked();
		Assert.False(Get<GameObject>(popup, "m_RankRequiredNode").activeSelf);
		PopupScene.Click(popup, "m_UnlockButton");
		Assert.False(popup.IsActive());

		// The fog, collapse and HQ level-up sequence, then the district's structures and the server's unlock.
		RunUntil(() => player.Districts.Count == 2, 900);
		// The level-up clip has run past the swap time and ended: level 1's model alone stands in the socket.
		Assert.Equal(1, playerBase.HQSocket.childCount);
		Assert.Equal("HQ1(Clone)", playerBase.HQSocket.GetChild(0).name);
		Assert.Equal(1000 - GameData.DistrictsMetaData[1].m_Cost, player.Data.m_Credits);
		Assert.Equal(3, player.Rank);
		StructurePlacement turret = player.Data.m_Districts[0].m_Structures.FindLast(a_Placement => a_Placement.StructureType == GameData.EStructureType.Turret);
		Assert.Equal(1, turret.Index);
		// The new HQ turret is set up (StructureTurret.OnInit: its gun on the model's socket) before its AI starts, which
		// then gets its range trigger.
		List<Structure> turrets;
		Assert.True(playerBase.HQDistrict.FindStructures(GameData.EStructureType.Turret, out turrets));
		Assert.NotNull(turrets[0].GetComponentInChildren<Turret>());
		Assert.NotNull(turrets[0].transform.Find("AI/MaxRangeCollider"));
		List<StructurePlacement> unlocked = player.Data.m_Districts[1].m_Structures;
		Assert.Equal(GameData.EStructureType.Generator, unlocked[0].StructureType);
		Assert.Equal(new IntVector2(0, 1), unlocked[0].Position);
		Assert.Equal(GameData.EStructureType.Roadblock, unlocked[1].StructureType);
		Assert.Equal(new IntVector2(0, 0), unlocked[1].Position);
		Assert.Contains("<DistrictID>1</DistrictID>", File.ReadAllText(SaveFile));
	}

	[Fact]
	public void NewsAddsTheDailyUnitAndReportsAlliesAndInvites()
	{
		Player player = LogInWithBase();
		int owned = player.Data.m_NumUnitsOwned;
		List<ItemContent> daily = null;
		int invites = 0;
		List<Ally> allies = null;

		player.GetNews((a_Daily, a_Gifts, a_Invites, a_Allies, a_Challenges) =>
		{
			daily = a_Daily;
			invites = a_Invites;
			allies = a_Allies;
		}, a_Error => Assert.Fail(a_Error.ToString()));
		RunUntil(() => daily != null);

		ItemContent_Unit unit = Assert.IsType<ItemContent_Unit>(Assert.Single(daily));
		Assert.Equal(0, unit.SlotID);
		Assert.Equal(unit.UnitID, player.AvailableUnits[0].m_UnitDefinition.m_UnitID);
		Assert.Single(allies);
		Assert.Equal(5, invites);
		Assert.False(player.HasNews);
	}
}
