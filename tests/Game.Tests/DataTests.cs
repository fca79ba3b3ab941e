using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Game data load from TextAssetContainer (every table, GameValues read) and rule look-ups on the
/// shipped data (XP, medals, damage, upgrade cost, shop price windows, chapters, rank unlocks, fusion and
/// evolution costs).
/// </summary>
public class DataTests : GameTestBase
{
	/// <summary>A fresh GameData.LoadGameData run, as LocalServerAPI.LoginPlayer starts it.</summary>
	private static void LoadGameData()
	{
		AddDLCManager();
		GameData.ResetState();
		bool finished = false;
		CoroutineExecutor.Get().StartCoroutine(GameData.LoadGameData(() => finished = true));
		RunUntil(() => finished);
		Assert.True(GameData.Loaded);
	}

	[Fact]
	public void LoadGameDataFillsEveryTable()
	{
		LoadGameData();

		Assert.Equal(5, GameData.DistrictsMetaData.Length);
		Assert.Equal(500, GameData.DistrictsMetaData[1].m_Cost);
		Assert.NotEmpty(GameData.GetPossibleDestructiblePresetIDsForDistrict(1));
		Assert.Equal(18, GameData.StructureDefinitions.Length);
		// Up to the highest rank the offline server gives its opponents (1-39).
		Assert.Equal(39, GameData.GetMaximumRank());
		GameData.UnitDefinition unit;
		Assert.True(GameData.FindUnitDefinitionForUnitID(0, out unit));
		Assert.Equal(500, unit.m_EvolveCreditsCost);
		Assert.Equal(new[] { 10, 15, 20, 25 }, GameData.MaxLevelForRarity);
		Assert.Equal(7, GameData.MissionDescriptions.Count);
		Assert.Equal(2, GameData.Chapters.Length);
		Assert.Contains(GameData.ShopItems, a_Item => a_Item.m_ItemID == "gacha_1");
		Assert.NotNull(GameData.GetActiveBossEvent(new DateTime(2026, 1, 1)).GetEventStage(1));
		Assert.NotEmpty(GameData.GetBannerDefinitions("Advert", new DateTime(2026, 1, 1)));
		Assert.Equal("WinXCampaigns", GameData.Challenges.m_Daily[0].m_Type.ToString());
		Assert.Equal(2, GameData.SpecialEvents.Length);
		Assert.Equal(86400, GameData.NotificationValues.InactivityNotificationSeconds);
		// Every value of Game.xml's GameValues is non-zero: none may be left unread by the deserialiser.
		foreach (FieldInfo field in typeof(GameData.GameValueList).GetFields())
		{
			Assert.NotEqual(Convert.ToDouble(0), Convert.ToDouble(field.GetValue(GameData.GameValues)));
		}
		Assert.Equal(300, GameData.GameValues.SecondsPerEnergy);
		Assert.Equal(0.08f, GameData.GameValues.Chapter1HPFactor);
	}

	[Fact]
	public void ABossStageWithAnUnknownBossUnitIsLeftUnboundAndTheLoadFinishes()
	{
		// Stage 3 of the shipped boss table names unit 909, which has no boss definition.
		byte[] boss = ((TextAsset)Resources.Load("Data/Boss")).bytes;
		string text = System.Text.Encoding.UTF8.GetString(boss).Replace("<BossUnitID>902<", "<BossUnitID>909<");
		System.Text.Encoding.UTF8.GetBytes(text).CopyTo(boss, 0);

		LoadGameData();
		GameData.BossEvent bossEvent = GameData.GetActiveBossEvent(new DateTime(2026, 1, 1));
		Assert.NotNull(bossEvent.GetEventStage(2).m_BossUnitDefinition);
		Assert.Null(bossEvent.GetEventStage(3).m_BossUnitDefinition);
	}

	[Fact]
	public void RuleLookUpsFollowTheShippedData()
	{
		LoadGameData();
		GameData.MissionDefinition mission2, mission3, mission4;
		Assert.True(GameData.FindMissionForID(2, out mission2));
		Assert.True(GameData.FindMissionForID(3, out mission3));
		Assert.True(GameData.FindMissionForID(4, out mission4));

		// XP for a result, and a special event's 150 % mission XP.
		Assert.Equal(40, GameData.GetCampaignXP(mission2, true, null, EMedalType.Gold));
		Assert.Equal(30, GameData.GetCampaignXP(mission2, true, null, EMedalType.Silver));
		Assert.Equal(10, GameData.GetCampaignXP(mission2, false, null, EMedalType.Gold));
		GameData.SpecialEvent specialEvent = GameData.GetCurrentSpecialEvent(new DateTime(2026, 6, 3));
		Assert.Equal(60, GameData.GetCampaignXP(mission2, true, specialEvent, EMedalType.Gold));
		Assert.Equal(28, GameData.GetPVPXP(2, true, null, EMedalType.Gold));

		int silver, gold;
		GameData.GetMedalTreshold(GameData.EMissionType.PVP, out silver, out gold);
		Assert.Equal(50, silver);
		Assert.Equal(90, gold);

		// The table is attack type by shielding type: tracked abilities beat wheeled units, lose to hovering.
		Assert.Equal(1.5f, GameData.GetDamageMultiplier(GameData.EAttackType.TRACKED_ABILITY, GameData.EShieldingType.UNIT_WHEELED));
		Assert.Equal(0.5f, GameData.GetDamageMultiplier(GameData.EAttackType.TRACKED_ABILITY, GameData.EShieldingType.UNIT_HOVERING));
		Assert.Equal(0.5f, GameData.GetDamageMultiplier(GameData.EAttackType.WHEELED_ABILITY, GameData.EShieldingType.UNIT_TRACKED));

		// A level-1 generator's upgrade costs the level-2 price of its district (district 0 pays district 1's).
		StructurePlacement generator = new StructurePlacement(GameData.EStructureType.Generator);
		generator.Level = 1;
		Assert.Equal(300, GameData.GetCostForUpgrade(0, generator));
		Assert.Equal(400, GameData.GetCostForUpgrade(2, generator));

		// gacha_1 costs 1000 credits inside its June 2026 window (both ends included) and 1500 outside; it has no gold price.
		GameData.ShopItem gacha = Array.Find(GameData.ShopItems, a_Item => a_Item.m_ItemID == "gacha_1");
		int cost;
		Assert.True(gacha.GetCost(new DateTime(2026, 6, 30, 23, 59, 59), GameData.ShopItem.ECURRENCYTYPE.Credits, out cost));
		Assert.Equal(1000, cost);
		Assert.True(gacha.GetCost(new DateTime(2026, 7, 1), GameData.ShopItem.ECURRENCYTYPE.Credits, out cost));
		Assert.Equal(1500, cost);
		Assert.False(gacha.GetCost(new DateTime(2026, 7, 1), GameData.ShopItem.ECURRENCYTYPE.Coins, out cost));
		// None stands for a single-currency item's own currency.
		Assert.True(gacha.GetCost(new DateTime(2026, 7, 1), GameData.ShopItem.ECURRENCYTYPE.None, out cost));
		Assert.Equal(1500, cost);

		// Each chapter-end mission closes its chapter.
		Assert.Same(GameData.Chapters[0], GameData.GetChapterForMission(mission3));
		Assert.Same(GameData.Chapters[1], GameData.GetChapterForMission(mission4));

		// Rank 1 -> 2 unlocks the wall, the turret and district 1; rank 2 -> 3 does not list them again.
		List<string> unlocked = GameData.GetUnlockInfoElementsBetweenRanks(1, 2).ConvertAll(a_Element => a_Element.m_UnlockLabel);
		Assert.Equal(new[] { "Label_Structure_Wall_Unlock", "Label_Structure_Turret_Unlock", "Label_District1_Unlock" }, unlocked);
		Assert.DoesNotContain("Label_District1_Unlock", GameData.GetUnlockInfoElementsBetweenRanks(2, 3).ConvertAll(a_Element => a_Element.m_UnlockLabel));

		// Fusion: half the base unit's cost (level 3: 50 + 2 * 10) plus each material's full cost (level 1: 50).
		GameData.UnitDefinition unit0, unit1;
		GameData.FindUnitDefinitionForUnitID(0, out unit0);
		GameData.FindUnitDefinitionForUnitID(1, out unit1);
		AvailableUnit[] units = { AvailableUnit.CreateWithLevel(unit0, 3, 0), AvailableUnit.CreateWithLevel(unit1, 1, 1) };
		Assert.Equal(35 + 50, FusionFunctions.GetFusionCost(units, 0, new[] { 1 }));
		Assert.Equal(500, FusionFunctions.GetEvolutionCreditsCost(units[0]));
		Assert.True(FusionFunctions.CanEvolveUnit(units[0]));
	}
}
