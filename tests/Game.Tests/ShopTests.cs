/*
 * Checks shop prices against the shipped shop data and buys soft-currency items on the offline
 * server. Item fetches a shop entry by ID. Buy sends a purchase and waits until its success
 * callback runs, failing on the error callback. The pricing tests query GetCost at fixed instants
 * on both sides of the sale window. The purchase tests compare balances, unit slots and caps
 * before and after, and one reloads the player to check that the purchase reached the save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Shop prices by time window on the shipped Shop.xml, and buying soft-currency items through
/// Player.RequestItemPurchase on the offline server.
/// </summary>
public class ShopTests : GameTestBase
{
	// Shop.xml holds regular prices at any time and a sale through June 2026.
	private static readonly DateTime s_Regular = new DateTime(2026, 8, 1, 12, 0, 0);
	/// <summary>
	/// Mid-June falls inside the sale window, where the gacha costs 1000 credits instead of 1500.
	/// </summary>
	private static readonly DateTime s_Sale = new DateTime(2026, 6, 15, 12, 0, 0);
	/// <summary>
	/// The sale's last second; one second later, 1 July 00:00:00, the regular 1500 applies again,
	/// so the window's end is inclusive to the second.
	/// </summary>
	private static readonly DateTime s_SaleLastSecond = new DateTime(2026, 6, 30, 23, 59, 59);

	/// <summary>
	/// Array.Find yields null when no entry has the ID, so the assert makes a missing shop item
	/// fail here instead of later.
	/// </summary>
	private static GameData.ShopItem Item(string a_ItemID)
	{
		GameData.ShopItem item = Array.Find(GameData.ShopItems, a_Item => a_Item.m_ItemID == a_ItemID);
		Assert.NotNull(item);
		return item;
	}

	private static void Buy(Player a_Player, DateTime a_Time, GameData.ShopItem.ECURRENCYTYPE a_Currency, GameData.ShopItem a_Item)
	{
		bool done = false;
		// done is set only by the success callback and the error callback fails the test, so
		// RunUntil ends only after a completed purchase.
		a_Player.RequestItemPurchase(a_Time, a_Currency, a_Item, (a_Items, a_Challenges) => done = true, a_Error => Assert.Fail("purchase failed: " + a_Error));
		RunUntil(() => done);
	}

	[Fact]
	public void ItemsArePricedByTheWindowOfTheTime()
	{
		LogInOffline();
		GameData.ShopItem gacha = Item("gacha_1");
		int cost;
		string discount;

		Assert.True(gacha.GetCost(s_Regular, GameData.ShopItem.ECURRENCYTYPE.Credits, out cost, out discount));
		Assert.Equal(1500, cost);
		Assert.True(string.IsNullOrEmpty(discount));
		Assert.True(gacha.GetCost(s_Sale, GameData.ShopItem.ECURRENCYTYPE.Credits, out cost, out discount));
		Assert.Equal(1000, cost);
		Assert.Equal("Label_Discount", discount);
		Assert.True(gacha.GetCost(s_SaleLastSecond, GameData.ShopItem.ECURRENCYTYPE.Credits, out cost));
		Assert.Equal(1000, cost);
		Assert.True(gacha.GetCost(s_SaleLastSecond.AddSeconds(1), GameData.ShopItem.ECURRENCYTYPE.Credits, out cost));
		Assert.Equal(1500, cost);
		// The gacha has no Coins price, so GetCost reports false for that currency.
		Assert.False(gacha.GetCost(s_Sale, GameData.ShopItem.ECURRENCYTYPE.Coins, out cost));

		// None stands for the item's own currency; two at once are refused.
		Assert.True(Item("energy_5").GetCost(s_Sale, GameData.ShopItem.ECURRENCYTYPE.None, out cost));
		// During the sale energy_5 costs 3 in its own currency, against the 5 coins paid at the
		// regular time in the last test.
		Assert.Equal(3, cost);
		Assert.True(gacha.GetCost(s_Sale, GameData.ShopItem.ECURRENCYTYPE.None, out cost));
		Assert.Equal(1000, cost);
		Assert.False(gacha.GetCost(s_Sale, GameData.ShopItem.ECURRENCYTYPE.Coins | GameData.ShopItem.ECURRENCYTYPE.Credits, out cost));
		Assert.False(Item("energy_10").GetCost(s_Sale, GameData.ShopItem.ECURRENCYTYPE.Credits, out cost));

		// The price must not rise between display and purchase.
		Assert.False(gacha.IsNewTimeEqualOrCheaper(s_Sale, s_Regular, GameData.ShopItem.ECURRENCYTYPE.Credits));
		// Going from the regular 1500 to the sale's 1000 is cheaper and passes, as does an equal
		// price a day later; the opposite direction, from 1000 up to 1500, is the one refused just
		// above.
		Assert.True(gacha.IsNewTimeEqualOrCheaper(s_Regular, s_Sale, GameData.ShopItem.ECURRENCYTYPE.Credits));
		Assert.True(gacha.IsNewTimeEqualOrCheaper(s_Regular, s_Regular.AddDays(1), GameData.ShopItem.ECURRENCYTYPE.Credits));
	}

	[Fact]
	public void ItemIdsGiveTheTypeThePackPartsAndTheStoreProductId()
	{
		LogInOffline();
		// GetInAppPurchaseID joins the bundle identifier set here and the item ID with a dot.
		ApplicationSettings settings = new GameObject("ApplicationSettings").AddComponent<ApplicationSettings>();
		Set(settings, "m_BundleIdentifier", "com.example.game");

		GameData.ShopItem coins = Item("hc_100");
		int cost;
		Assert.Equal(GameData.ShopItem.ESHOPITEMTYPE.COINS, coins.m_ShopItemType);
		Assert.Equal(100, coins.m_Amount);
		Assert.False(coins.GetCost(s_Regular, GameData.ShopItem.ECURRENCYTYPE.None, out cost));
		Assert.Equal("com.example.game.hc_100", coins.GetInAppPurchaseID());
		// The store stand-in tells no local price.
		Assert.Equal(string.Empty, coins.GetHardCurrencyCost());

		GameData.ShopItem pack = Item("gacha_1,credits_1000");
		Assert.Equal(GameData.ShopItem.ESHOPITEMTYPE.PACK, pack.m_ShopItemType);
		// A comma-separated ID makes a pack whose parts follow the ID's order.
		Assert.Equal(new[] { "gacha_1", "credits_1000" }, Array.ConvertAll(pack.m_ContainedItems, a_Part => a_Part.m_ItemID));
		Assert.True(pack.GetCost(s_Regular, GameData.ShopItem.ECURRENCYTYPE.None, out cost));
		Assert.Equal(18, cost);
		Assert.Equal(GameData.ShopItem.ESHOPITEMTYPE.ENERGY, Item("energy_10").m_ShopItemType);
		Assert.Equal(10, Item("energy_10").m_Amount);
	}

	[Fact]
	public void BuyingAGachaWithSteelAtTheSalePriceAddsAUnitToTheArsenal()
	{
		Player player = LogInOffline();
		int credits = player.Credits;
		int owned = player.Data.m_NumUnitsOwned;
		// The new unit is expected in the first free slot, taken before buying.
		int freeSlot = player.GetFreeUnitIndices(1)[0];

		Buy(player, s_Sale, GameData.ShopItem.ECURRENCYTYPE.Credits, Item("gacha_1"));

		Assert.Equal(credits - 1000, player.Credits);
		Assert.NotNull(player.AvailableUnits[freeSlot]);
		Assert.Equal(freeSlot, player.AvailableUnits[freeSlot].m_SlotID);
		Assert.Equal(owned + 1, player.Data.m_NumUnitsOwned);

		// Dropping both singletons and logging in again reads the player back from the save, so
		// the checks below prove the purchase was stored.
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		Player reloaded = LogInOffline();
		Assert.Equal(credits - 1000, reloaded.Credits);
		Assert.Equal(player.AvailableUnits[freeSlot].m_UnitDefinition.m_UnitID, reloaded.AvailableUnits[freeSlot].m_UnitDefinition.m_UnitID);
	}

	[Fact]
	public void BuyingFuelAndSteelWithGoldAddsThemUpToTheirCaps()
	{
		Player player = LogInOffline();
		bool started = false;
		// Starting an attack spends one energy, which leaves room for the energy purchase.
		player.StartCampaignAttack(GameData.MissionDescriptions[0].MissionID, 0, () => started = true, () => Assert.Fail("attack refused"));
		RunUntil(() => started);
		Assert.Equal(GameData.GameValues.MaxEnergy - 1, player.Energy);
		int coins = player.Coins;

		Buy(player, s_Regular, GameData.ShopItem.ECURRENCYTYPE.None, Item("energy_5"));
		// 5 energy bought with only one missing: energy stops at MaxEnergy, yet the full 5 coins
		// are charged.
		Assert.Equal(GameData.GameValues.MaxEnergy, player.Energy);
		Assert.Equal(coins - 5, player.Coins);

		player.Data.m_Credits = player.MaxCredits - 300;
		// 300 below the cap plus 1000 credits ends at MaxCredits; the other 700 are lost, and 10
		// coins are paid.
		Buy(player, s_Regular, GameData.ShopItem.ECURRENCYTYPE.None, Item("credits_1000"));
		Assert.Equal(player.MaxCredits, player.Credits);
		Assert.Equal(coins - 5 - 10, player.Coins);
	}
}
