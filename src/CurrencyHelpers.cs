using System;

/// <summary>
/// Splits a price in credits between the player's credits and coins: credits first, the rest in
/// coins at the rate of GameData.CoinsToCredits.
/// </summary>
public static class CurrencyHelpers
{
	/// <summary>
	/// a_CoinsToSpend may be more than the player holds; the result tells whether the player can pay.
	/// </summary>
	public static bool CalculatePaymentCurrency(int a_Credits, int a_Coins, int a_CreditCost, out int a_CreditsToSpend, out int a_CoinsToSpend)
	{
		int missingCredits;
		return CalculatePaymentCurrency(a_Credits, a_Coins, a_CreditCost, out a_CreditsToSpend, out a_CoinsToSpend, out missingCredits);
	}

	/// <summary>
	/// a_MissingCredits is the part of the cost that credits alone do not cover, zero when they do.
	/// </summary>
	public static bool CalculatePaymentCurrency(int a_Credits, int a_Coins, int a_CreditCost, out int a_CreditsToSpend, out int a_CoinsToSpend, out int a_MissingCredits)
	{
		a_CreditsToSpend = Math.Max(0, Math.Min(a_Credits, a_CreditCost));
		a_MissingCredits = Math.Max(0, a_CreditCost - a_CreditsToSpend);
		a_CoinsToSpend = CoinsForCredits(a_MissingCredits);
		return a_CoinsToSpend <= a_Coins;
	}

	/// <summary>
	/// The table's steps are points of a price line: up to the first step and past the last the
	/// nearest step's rate applies, between two steps the price runs straight from one to the
	/// other; the coins are rounded up.
	/// </summary>
	private static int CoinsForCredits(int a_Credits)
	{
		if (a_Credits <= 0)
		{
			return 0;
		}
		GameData.CoinToCredit[] steps = (GameData.CoinToCredit[])GameData.CoinsToCredits.Clone();
		Array.Sort(steps, (a_Left, a_Right) => a_Left.Credits.CompareTo(a_Right.Credits));
		GameData.CoinToCredit first = steps[0];
		GameData.CoinToCredit last = steps[steps.Length - 1];
		double coins;
		if (a_Credits <= first.Credits)
		{
			coins = (double)a_Credits * first.Coins / first.Credits;
		}
		else if (a_Credits >= last.Credits)
		{
			coins = (double)a_Credits * last.Coins / last.Credits;
		}
		else
		{
			int upper = 1;
			while (steps[upper].Credits < a_Credits)
			{
				upper++;
			}
			GameData.CoinToCredit below = steps[upper - 1];
			GameData.CoinToCredit above = steps[upper];
			coins = below.Coins + (double)(a_Credits - below.Credits) * (above.Coins - below.Coins) / (above.Credits - below.Credits);
		}
		return (int)Math.Ceiling(coins - 1e-9);
	}
}
