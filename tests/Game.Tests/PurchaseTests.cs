using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Gold bought with real money and unconsumed purchases replayed (Player with InAppPurchases on the Unibill
/// stand-in and the offline server), the split of a steel price into steel and gold (CurrencyHelpers on
/// GameData.CoinsToCredits).
/// </summary>
public class PurchaseTests : GameTestBase
{
	private GameData.ShopItem m_Gold100;

	private Player LogInWithStore()
	{
		Player player = LogInOffline();
		InAppPurchases.Create();
		Assert.True(InAppPurchases.Instance.Initialised);
		m_Gold100 = Array.Find(GameData.ShopItems, a_Item => a_Item.m_ItemID == "hc_100");
		return player;
	}

	public override void Dispose()
	{
		ResetStore();
		base.Dispose();
	}

	[Fact]
	public void APaidGoldPurchaseIsCreditedByTheServerAndConsumed()
	{
		Player player = LogInWithStore();
		int coins = player.Coins;
		Unibiller.PretendStoreAnswers(StandInPurchaseAnswer.Paid);

		bool paid = false;
		player.RequestHardCurrencyPurchase(m_Gold100, () => paid = true, () => Assert.Fail("failed"), () => Assert.Fail("cancelled"));
		RunUntil(() => paid);

		// The offline server answers any receipt with the total plus 100.
		Assert.Equal(coins + 100, player.Coins);
		Assert.False(player.HasOutstandingPurchases());
	}

	[Fact]
	public void ACancelledGoldPurchaseCreditsNothingAndLeavesNothingToConsume()
	{
		Player player = LogInWithStore();
		int coins = player.Coins;
		bool cancelled = false;

		player.RequestHardCurrencyPurchase(m_Gold100, () => Assert.Fail("paid"), () => Assert.Fail("failed"), () => cancelled = true);

		Assert.True(cancelled);
		Assert.Equal(coins, player.Coins);
		Assert.False(player.HasOutstandingPurchases());
	}

	[Fact]
	public void UnconsumedPurchasesAreCreditedOneByOneThenConsumed()
	{
		Player player = LogInWithStore();
		int coins = player.Coins;
		Unibiller.PretendStoreAnswers(StandInPurchaseAnswer.Paid);
		// Paid twice while the game went away before crediting them.
		for (int i = 0; i < 2; i++)
		{
			InAppPurchases.Instance.Purchase(m_Gold100.GetInAppPurchaseID(), string.Empty, (a_Receipt, a_Transaction) => { }, null, null);
		}
		Assert.True(player.HasOutstandingPurchases());

		List<GameData.ShopItem> replayed = new List<GameData.ShopItem>();
		bool completed = false;
		player.ProcessOutstandingPurchases((a_Item, a_Next) => { replayed.Add(a_Item); a_Next(); }, () => completed = true);
		RunUntil(() => completed);

		Assert.Equal(new[] { m_Gold100, m_Gold100 }, replayed);
		Assert.Equal(coins + 200, player.Coins);
		Assert.False(player.HasOutstandingPurchases());
	}

	[Fact]
	public void ASteelPriceIsPaidWithSteelFirstThenGoldAtTheTableRate()
	{
		LogInOffline();
		int credits, coins, missing;

		Assert.True(CurrencyHelpers.CalculatePaymentCurrency(1000, 0, 800, out credits, out coins, out missing));
		Assert.Equal(new[] { 800, 0, 0 }, new[] { credits, coins, missing });

		// Shop.xml: 1 gold for 100 steel, 10 gold for 1100; straight between them, the last rate beyond, rounded up.
		int[][] cases =
		{
			new[] { 100, 1 }, new[] { 1100, 10 }, new[] { 50, 1 }, new[] { 600, 6 }, new[] { 2200, 20 }, new[] { 2201, 21 },
		};
		foreach (int[] c in cases)
		{
			Assert.True(CurrencyHelpers.CalculatePaymentCurrency(0, 100, c[0], out credits, out coins, out missing));
			Assert.Equal(c[1], coins);
			Assert.Equal(c[0], missing);
		}

		Assert.True(CurrencyHelpers.CalculatePaymentCurrency(300, 1, 400, out credits, out coins, out missing));
		Assert.Equal(new[] { 300, 1, 100 }, new[] { credits, coins, missing });

		// Short of gold: the gold needed is still told, so the buy-gold popup can ask for it.
		Assert.False(CurrencyHelpers.CalculatePaymentCurrency(0, 5, 1100, out credits, out coins));
		Assert.Equal(10, coins);
	}
}
