// Stand-in of the Unibill billing plugin (see README): its Unibiller, written from src's callers (UICommon and the
// game's store wrapper InAppPurchases). There is no store: products have no local price, nothing is owned, and a
// purchase answers cancelled, so the game sees every item unpaid. Only a test's own call to PretendStoreAnswers may
// make the store answer otherwise; the game never calls it.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// How initialisation ended, as Unibill reports it.
/// </summary>
public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR,
}

/// <summary>
/// What the store answers to a purchase. Stand-in only: set by a test through Unibiller.PretendStoreAnswers.
/// </summary>
public enum StandInPurchaseAnswer
{
	Cancelled,
	Failed,
	Paid,
}

/// <summary>
/// A paid purchase: the product, the store's receipt and its transaction id.
/// </summary>
public sealed class PurchaseEvent
{
	public readonly string PurchasedItemId;
	public readonly string Receipt;
	public readonly string TransactionId;

	public PurchaseEvent(string a_PurchasedItemId, string a_Receipt, string a_TransactionId)
	{
		PurchasedItemId	= a_PurchasedItemId;
		Receipt			= a_Receipt;
		TransactionId	= a_TransactionId;
	}
}

/// <summary>
/// The store front. Paid purchases stay owned until they are consumed.
/// </summary>
public static class Unibiller
{
	private static StandInPurchaseAnswer	s_Answer = StandInPurchaseAnswer.Cancelled;
	private static readonly List<PurchaseEvent>	s_Unconsumed = new List<PurchaseEvent>();
	private static int						s_TransactionCount;

	public static event Action<UnibillState>	onBillerReady;
	public static event Action<PurchaseEvent>	onPurchaseCompleteEvent;
	public static event Action<string>			onPurchaseFailed;
	public static event Action<string>			onPurchaseCancelled;

	public static void showAccountPicker()
	{
		Debug.Log("Unibiller stand-in: no store accounts to pick from");
	}

	/// <summary>
	/// The stand-in's store is always reachable; its catalogue has no prices.
	/// </summary>
	public static void Initialise()
	{
		if (onBillerReady != null)
		{
			onBillerReady(UnibillState.SUCCESS);
		}
	}

	/// <summary>
	/// False: no product has a price in the player's currency here.
	/// </summary>
	public static bool TryGetLocalizedPrice(string a_ProductId, out decimal a_Price, out string a_IsoCurrencyCode, out string a_PriceString)
	{
		a_Price				= 0m;
		a_IsoCurrencyCode	= null;
		a_PriceString		= null;
		return false;
	}

	/// <summary>
	/// Answers at once through the purchase events: cancelled, unless a test has said otherwise.
	/// </summary>
	public static void initiatePurchase(string a_ProductId, string a_DeveloperPayload)
	{
		switch (s_Answer)
		{
			case StandInPurchaseAnswer.Paid:
				PurchaseEvent purchase = CreatePurchase(a_ProductId, a_DeveloperPayload);
				s_Unconsumed.Add(purchase);
				if (onPurchaseCompleteEvent != null)
				{
					onPurchaseCompleteEvent(purchase);
				}
				break;
			case StandInPurchaseAnswer.Failed:
				if (onPurchaseFailed != null)
				{
					onPurchaseFailed(a_ProductId);
				}
				break;
			default:
				if (onPurchaseCancelled != null)
				{
					onPurchaseCancelled(a_ProductId);
				}
				break;
		}
	}

	/// <summary>
	/// Paid purchases not consumed yet.
	/// </summary>
	public static PurchaseEvent[] GetUnconsumedPurchases()
	{
		return s_Unconsumed.ToArray();
	}

	/// <summary>
	/// Consumes the oldest owned purchase of the product; false when none is owned.
	/// </summary>
	public static bool ConsumePurchase(string a_ProductId)
	{
		int index = s_Unconsumed.FindIndex(a_Purchase => a_Purchase.PurchasedItemId == a_ProductId);
		if (index < 0)
		{
			return false;
		}
		s_Unconsumed.RemoveAt(index);
		return true;
	}

	/// <summary>
	/// Stand-in only, for tests: what the store answers to the purchases that follow.
	/// </summary>
	public static void PretendStoreAnswers(StandInPurchaseAnswer a_Answer)
	{
		s_Answer = a_Answer;
	}

	/// <summary>
	/// A receipt in the Play Store's form: the signed purchase data as a JSON string, and its signature (none here).
	/// </summary>
	private static PurchaseEvent CreatePurchase(string a_ProductId, string a_DeveloperPayload)
	{
		++s_TransactionCount;
		string transactionId = "stand-in." + s_TransactionCount;
		string purchaseData = JsonSerializer.Serialize(new Dictionary<string, object>
		{
			{ "orderId", transactionId },
			{ "packageName", string.Empty },
			{ "productId", a_ProductId },
			{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
			{ "purchaseState", 0 },
			{ "purchaseToken", "stand-in-token." + s_TransactionCount },
			{ "developerPayload", a_DeveloperPayload ?? string.Empty },
		});
		string receipt = JsonSerializer.Serialize(new Dictionary<string, string>
		{
			{ "json", purchaseData },
			{ "signature", string.Empty },
		});
		return new PurchaseEvent(a_ProductId, receipt, transactionId);
	}
}
