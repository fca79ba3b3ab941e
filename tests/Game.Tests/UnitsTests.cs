/*
 * Tests unit operations on a fresh offline profile. Each test logs in offline and may place extra
 * units with GiveUnit. It then calls a Player operation with a copy of the profile, as the base
 * editor would pass it, and spins RunUntil until the callback sets done. Credits, coins, slots and
 * unit counts are then compared with values read before the call. Some tests log in again through
 * LogInAgain to check that the change reached the save file.
 */
using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Fuse, evolve, sell (Player's operations on the offline server, with the base editor's copy of the
/// profile as the program passes it), unit slots and the squad (PlayerData swaps sent with a base update, the
/// slot rules of BaseEditorFunctions), and steel and gold spent through PlayerData.
/// </summary>
public class UnitsTests : GameTestBase
{
	// A fresh offline profile: units 1 and 401 in arsenal slots 3 and 4, units 0, 400 and 800 in the squad slots.
	private const int c_Arsenal1 = 3;
	private const int c_Arsenal401 = 4;

	/// <summary>
	/// One empty map for the tests that send no steel-generator collections with their request. The
	/// sell tests pass null instead.
	/// </summary>
	private static readonly Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> s_NoCollections =
		new Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>>();

	/// <summary>Puts a unit into an empty slot of the logged-in profile, as a reward would have.</summary>
	private static void GiveUnit(Player a_Player, int a_SlotID, int a_UnitID, int a_Level)
	{
		GameData.UnitDefinition definition;
		Assert.True(GameData.FindUnitDefinitionForUnitID(a_UnitID, out definition));
		// Edits a copy of the unit array and gives the whole array to CopyUnits, so the profile's
		// units change only through that method.
		AvailableUnit[] units = (AvailableUnit[])a_Player.Data.m_AvailableUnits.Clone();
		// The slot ID goes into the unit as well, so its m_SlotID matches its index in the array.
		units[a_SlotID] = AvailableUnit.CreateWithLevel(definition, a_Level, a_SlotID);
		a_Player.Data.CopyUnits(units);
	}

	/// <summary>Logs out and in again on the offline server: the profile then comes from its save file.</summary>
	private static Player LogInAgain()
	{
		// With both instances destroyed, LogInOffline cannot reuse the profile in memory and
		// builds it again from what was saved.
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		return LogInOffline();
	}

	[Fact]
	public void FuseUnitsFeedsTheMaterialsToTheBaseUnitAndPaysForThem()
	{
		Player player = LogInOffline();
		// Unit 2 at level 3 in slot 5 is the second material. Its cost of 50 + 10 * 2 = 70 is the
		// last term of the expected fusion cost.
		GiveUnit(player, 5, 2, 3);
		AvailableUnit baseUnit = player.AvailableUnits[c_Arsenal1];
		int[] materials = { c_Arsenal401, 5 };
		// Computed before fusing, because the fusion empties both material slots and their points
		// can no longer be read.
		int expectedPoints = baseUnit.UnitPoints + player.AvailableUnits[c_Arsenal401].MaterialUnitPoints + player.AvailableUnits[5].MaterialUnitPoints;
		int cost = FusionFunctions.GetFusionCost(player.AvailableUnits, c_Arsenal1, materials);
		int owned = player.Data.m_NumUnitsOwned;
		int credits = player.Credits;

		bool done = false;
		// The copy stands in for the base editor's profile. The callback is the only sign the
		// offline server has answered, so RunUntil waits on done.
		player.FuseUnits(new PlayerData(player.Data), s_NoCollections, c_Arsenal1, materials, a_Challenges => done = true);
		RunUntil(() => done);

		// Half the base unit's cost plus each material's whole cost (Cost curve: 50 + 10 a level).
		Assert.Equal(25 + 50 + 70, cost);
		Assert.Equal(credits - cost, player.Credits);
		Assert.Equal(expectedPoints, player.AvailableUnits[c_Arsenal1].UnitPoints);
		// 50 + 100 material points pass the 112 that level 2 needs.
		Assert.Equal(2, player.AvailableUnits[c_Arsenal1].Level);
		Assert.Null(player.AvailableUnits[c_Arsenal401]);
		Assert.Null(player.AvailableUnits[5]);
		// Two materials were consumed, so the owned count drops by exactly two.
		Assert.Equal(owned - 2, player.Data.m_NumUnitsOwned);
	}

	[Fact]
	public void FusionStopsAtTheMaxLevelOfTheRarity()
	{
		Player player = LogInOffline();
		// Feeding a level 10 unit into a level 9 unit of the same kind gives more points than the
		// rarity allows. The checks below show the result is clamped to the maximum, not carried
		// past it.
		GiveUnit(player, 5, 2, 9);
		GiveUnit(player, 6, 2, 10);

		bool done = false;
		player.FuseUnits(new PlayerData(player.Data), s_NoCollections, 5, new int[] { 6 }, a_Challenges => done = true);
		RunUntil(() => done);

		AvailableUnit fused = player.AvailableUnits[5];
		Assert.Equal(fused.MaxUnitPoints(), fused.UnitPoints);
		Assert.Equal(fused.MaxLevel(), fused.Level);
		Assert.True(FusionFunctions.IsUnitMaxLevel(fused));
		Assert.False(FusionFunctions.CanFuseUnit(fused));
	}

	[Fact]
	public void EvolveUnitGivesTheNextRarityKeepsTheLevelAndIsSaved()
	{
		Player player = LogInOffline();
		GiveUnit(player, 5, 1, 4);
		GiveUnit(player, 6, 1, 2);
		// Read before evolving, because slot 5 then holds the evolved unit, whose cost would
		// differ.
		int cost = FusionFunctions.GetEvolutionCreditsCost(player.AvailableUnits[5]);
		int credits = player.Credits;

		bool done = false;
		player.EvolveUnit(new PlayerData(player.Data), s_NoCollections, 5, 6, a_Challenges => done = true);
		RunUntil(() => done);

		Assert.Equal(500, cost);
		Assert.Equal(credits - cost, player.Credits);
		Assert.Equal(11, player.AvailableUnits[5].m_UnitDefinition.m_UnitID);
		Assert.Equal(4, player.AvailableUnits[5].Level);
		Assert.Null(player.AvailableUnits[6]);

		// Reloading from the save file proves the evolution, the consumed unit and the paid
		// credits were all persisted, not only applied in memory.
		Player reloaded = LogInAgain();
		Assert.Equal(11, reloaded.AvailableUnits[5].m_UnitDefinition.m_UnitID);
		Assert.Null(reloaded.AvailableUnits[6]);
		Assert.Equal(credits - cost, reloaded.Credits);
	}

	[Fact]
	public void EvolutionOnlyExistsBelowTheTopRarityAndKeepsItsClass()
	{
		LogInOffline();
		// Every definition is tried at level 1. Those that cannot evolve are skipped, and the rest
		// are evolved with a level 1 copy of themselves in slot 1.
		foreach (GameData.UnitDefinition definition in GameData.UnitDefinitions)
		{
			AvailableUnit unit = AvailableUnit.CreateWithLevel(definition, 1, 0);
			if (!FusionFunctions.CanEvolveUnit(unit))
			{
				continue;
			}
			unit.EvolveWith(AvailableUnit.CreateWithLevel(definition, 1, 1));
			Assert.Equal(definition.m_Rarity + 1, unit.m_UnitDefinition.m_Rarity);
			Assert.Equal(definition.m_Class, unit.m_UnitDefinition.m_Class);
		}
		GameData.UnitDefinition top;
		// Unit 20 is the case checked to have no evolution at all.
		Assert.True(GameData.FindUnitDefinitionForUnitID(20, out top));
		Assert.False(FusionFunctions.CanEvolveUnit(AvailableUnit.CreateWithLevel(top, 1, 0)));
	}

	[Fact]
	public void SellUnitAddsItsPriceRemovesItAndIsSaved()
	{
		Player player = LogInOffline();
		int price = player.AvailableUnits[c_Arsenal401].SellValue;
		int credits = player.Credits;
		int owned = player.Data.m_NumUnitsOwned;

		bool done = false;
		// Selling sends no collections, so null is passed where the other operations pass the
		// empty map.
		player.SellUnit(new PlayerData(player.Data), null, c_Arsenal401, a_Challenges => done = true);
		RunUntil(() => done);

		// Sell curve: 20 at level 1.
		Assert.Equal(20, price);
		Assert.Equal(credits + price, player.Credits);
		Assert.Null(player.AvailableUnits[c_Arsenal401]);
		Assert.Equal(owned - 1, player.Data.m_NumUnitsOwned);
		Assert.Equal(owned - 1, LogInAgain().Data.m_NumUnitsOwned);
	}

	[Fact]
	public void SellingAtFullSteelIsCappedAtTheMaximum()
	{
		Player player = LogInOffline();
		// Five below the cap, so the price of 20 would overshoot by 15. The assertion shows the
		// excess is dropped.
		player.Data.m_Credits = player.MaxCredits - 5;

		bool done = false;
		player.SellUnit(new PlayerData(player.Data), null, c_Arsenal401, a_Challenges => done = true);
		RunUntil(() => done);

		Assert.Equal(player.MaxCredits, player.Credits);
	}

	[Fact]
	public void EvolveShortOfSteelPaysTheRestInGold()
	{
		Player player = LogInOffline();
		// Evolving the level 1 unit 1 in slot 3 with the new copy in slot 5 costs 500. With 200
		// steel that leaves the 300 short that the next comment prices.
		GiveUnit(player, 5, 1, 1);
		player.Data.m_Credits = 200;
		int coins = player.Coins;

		bool done = false;
		player.EvolveUnit(new PlayerData(player.Data), s_NoCollections, c_Arsenal1, 5, a_Challenges => done = true);
		RunUntil(() => done);

		// 300 steel short: 1 coin buys 100, 10 buy 1100, in between the price runs straight: 1 + 200 * 9 / 1000.
		Assert.Equal(0, player.Credits);
		// The straight-line price gives 1 + 1.8 = 2.8 coins. The expected 3 shows it is rounded
		// up.
		Assert.Equal(coins - 3, player.Coins);
	}

	[Fact]
	public void AUnitSwappedIntoTheSquadIsSentWithTheBaseUpdate()
	{
		Player player = LogInOffline();
		int captainSlot = BaseEditorFunctions.GetUnitSlotForCaptain();
		AvailableUnit captain = player.AvailableUnits[captainSlot];
		AvailableUnit arsenalUnit = player.AvailableUnits[c_Arsenal1];
		Assert.True(player.IsUnitInAttackSquad(captain));
		Assert.False(player.IsUnitInAttackSquad(arsenalUnit));

		PlayerData editor = new PlayerData(player.Data);
		// The swap happens only in the editor's copy. The player's profile changes only once
		// UpdateBase sends it.
		editor.SwapUnitsInSlots(captainSlot, c_Arsenal1);
		bool done = false;
		// True means the copy differed from the profile and a request went out.
		Assert.True(player.UpdateBase(editor, s_NoCollections, a_Challenges => done = true));
		RunUntil(() => done);

		Assert.Equal(arsenalUnit.m_UnitDefinition, player.AvailableUnits[captainSlot].m_UnitDefinition);
		// Both units take the slot ID of their new position, not the one they came from.
		Assert.Equal(captainSlot, player.AvailableUnits[captainSlot].m_SlotID);
		Assert.Equal(captain.m_UnitDefinition, player.AvailableUnits[c_Arsenal1].m_UnitDefinition);
		Assert.Equal(c_Arsenal1, player.AvailableUnits[c_Arsenal1].m_SlotID);
		Assert.True(player.IsUnitInAttackSquad(player.AvailableUnits[captainSlot]));
		// Nothing left to send.
		Assert.False(player.UpdateBase(new PlayerData(player.Data), s_NoCollections, null));
	}

	[Fact]
	public void SlotRulesMapSquadDistrictAndArsenalSlots()
	{
		Player player = LogInOffline();
		int maxUnits = GameData.GameValues.MaxPlayerUnits;
		int perDistrict = GameData.GetMaxUnitSlotsPerDistrict();

		for (int squad = 0; squad < BaseEditorFunctions.NumSquadSlots; squad++)
		{
			// Each squad index maps to a mandatory slot, and that slot maps back to the same
			// index.
			int slot = BaseEditorFunctions.GetUnitSlotForSquadIndex(squad);
			Assert.True(BaseEditorFunctions.IsMandatoryUnitSlot(slot));
			Assert.Equal(squad, BaseEditorFunctions.GetSquadUnitIndexForUnitSlot(slot));
		}
		// The checks below cover edge slots: the last slot below MaxPlayerUnits, a slot past it,
		// and the first slot past the total all fall outside the squad and district ranges, giving
		// -1 or false.
		Assert.False(BaseEditorFunctions.IsMandatoryUnitSlot(maxUnits - 1));
		Assert.False(BaseEditorFunctions.IsMandatoryUnitSlot(maxUnits + 3));
		Assert.Equal(-1, BaseEditorFunctions.GetSquadUnitIndexForUnitSlot(maxUnits + 3));
		Assert.Equal(-1, BaseEditorFunctions.GetDistrictForSlot(maxUnits - 1));
		Assert.False(BaseEditorFunctions.IsDistrictSlot(maxUnits - 1));
		Assert.False(BaseEditorFunctions.IsDistrictSlot(GameData.TotalNumPlayerUnitSlots));
		for (int district = 0; district < GameData.GameValues.NumDistricts; district++)
		{
			// The first and last slot of each district must map back to that district and stay
			// inside the profile's total slot count.
			int first = BaseEditorFunctions.GetUnitSlotID(district, 0);
			int last = BaseEditorFunctions.GetUnitSlotID(district, perDistrict - 1);
			Assert.Equal(district, BaseEditorFunctions.GetDistrictForSlot(first));
			Assert.Equal(district, BaseEditorFunctions.GetDistrictForSlot(last));
			Assert.True(last < GameData.TotalNumPlayerUnitSlots);
			Assert.True(BaseEditorFunctions.IsDistrictSlot(last));
		}

		// Clearing a slot moves its unit to the first empty arsenal slot.
		PlayerData editor = new PlayerData(player.Data);
		int squadSlot = BaseEditorFunctions.GetUnitSlotForSquadIndex(2);
		AvailableUnit unit = editor.m_AvailableUnits[squadSlot];
		editor.MoveUnitToArsenal(squadSlot);
		Assert.Null(editor.m_AvailableUnits[squadSlot]);
		// Slot 0 is the first empty arsenal slot of a fresh profile, whose arsenal units sit in
		// slots 3 and 4.
		Assert.Same(unit, editor.m_AvailableUnits[0]);
		Assert.Equal(0, unit.m_SlotID);
		Assert.False(player.IsUnitInAttackSquad(unit));
	}
}
