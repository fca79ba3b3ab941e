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
	/// The smallest step of the table that covers the credits gives its coins; past the largest step
	/// its rate applies, rounded up.
	/// </summary>
	private static int CoinsForCredits(int a_Credits)
	{
		if (a_Credits <= 0)
		{
			return 0;
		}
		GameData.CoinToCredit[] table = GameData.CoinsToCredits;
		if (table == null || table.Length == 0)
		{
			return a_Credits;
		}
		GameData.CoinToCredit covering = null;
		GameData.CoinToCredit largest = table[0];
		foreach (GameData.CoinToCredit step in table)
		{
			if (step.Credits >= a_Credits && (covering == null || step.Credits < covering.Credits))
			{
				covering = step;
			}
			if (step.Credits > largest.Credits)
			{
				largest = step;
			}
		}
		if (covering != null)
		{
			return covering.Coins;
		}
		return (int)Math.Ceiling((double)a_Credits * largest.Coins / largest.Credits);
	}
}
