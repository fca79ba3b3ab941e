using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's store wrapper over Unibill: initialises the biller, reports local prices, starts
/// purchases and hands their answer to the caller, and lists and consumes the paid purchases that
/// are not consumed yet. Product ids are ApplicationSettings.BundleIdentifier + "." + item id.
/// </summary>
public class InAppPurchases
{
	private static InAppPurchases s_Instance;

	/// <summary>
	/// The callbacks of the purchase waiting for the store's answer; the store handles one at a time.
	/// </summary>
	private sealed class PendingPurchase
	{
		public string					m_ProductID;
		public Action<string, string>	m_Purchased;
		public Action					m_Failed;
		public Action					m_Cancelled;
	}

	private PendingPurchase m_PendingPurchase;

	public event Action<bool> OnInitialised;

	private InAppPurchases()
	{
		Unibiller.onBillerReady				+= OnBillerReady;
		Unibiller.onPurchaseCompleteEvent	+= OnPurchaseComplete;
		Unibiller.onPurchaseFailed			+= OnPurchaseFailed;
		Unibiller.onPurchaseCancelled		+= OnPurchaseCancelled;
	}

	public static bool Exists()
	{
		return s_Instance != null;
	}

	/// <summary>
	/// Creates the wrapper and starts the biller's initialisation; OnInitialised tells its result.
	/// </summary>
	public static void Create()
	{
		s_Instance = new InAppPurchases();
		Unibiller.Initialise();
	}

	public static InAppPurchases Instance
	{
		get { return s_Instance; }
	}

	public bool Initialised { get; private set; }

	/// <summary>
	/// The product's price in the player's currency; false while the store has not told it.
	/// </summary>
	public static bool GetItemCost(string a_ProductID, out decimal a_Amount, out string a_Currency)
	{
		string priceString;
		if (s_Instance == null || !s_Instance.Initialised)
		{
			a_Amount	= 0m;
			a_Currency	= null;
			return false;
		}
		return Unibiller.TryGetLocalizedPrice(a_ProductID, out a_Amount, out a_Currency, out priceString);
	}

	/// <summary>
	/// The product's price as the store writes it; empty while the store has not told it.
	/// </summary>
	public static string GetItemCostString(string a_ProductID)
	{
		decimal amount;
		string currency;
		string priceString;
		if (s_Instance == null || !s_Instance.Initialised || !Unibiller.TryGetLocalizedPrice(a_ProductID, out amount, out currency, out priceString))
		{
			return string.Empty;
		}
		return priceString;
	}

	/// <summary>
	/// Back to the state after Create, for a restart of the application: any waiting purchase is
	/// dropped and the biller is initialised again.
	/// </summary>
	public void Reset()
	{
		Initialised			= false;
		m_PendingPurchase	= null;
		Unibiller.Initialise();
	}

	public PurchasedConsumable[] GetOwnedConsumables()
	{
		List<PurchasedConsumable> owned = new List<PurchasedConsumable>();
		if (Initialised)
		{
			foreach (PurchaseEvent purchase in Unibiller.GetUnconsumedPurchases())
			{
				owned.Add(new PurchasedConsumable(purchase.PurchasedItemId, purchase.Receipt, purchase.TransactionId));
			}
		}
		return owned.ToArray();
	}

	public void Consume(string a_ProductID, Action a_Consumed, Action a_Failed)
	{
		if (Initialised && Unibiller.ConsumePurchase(a_ProductID))
		{
			Utils.SafeCall(a_Consumed);
		}
		else
		{
			Debug.LogWarning("Could not consume " + a_ProductID);
			Utils.SafeCall(a_Failed);
		}
	}

	/// <summary>
	/// a_Purchased gets the store's receipt and transaction id; the purchase stays owned until it is
	/// consumed.
	/// </summary>
	public void Purchase(string a_ProductID, string a_Payload, Action<string, string> a_Purchased, Action a_Failed, Action a_Cancelled)
	{
		PendingPurchase pending = new PendingPurchase();
		pending.m_ProductID	= a_ProductID;
		pending.m_Purchased	= a_Purchased;
		pending.m_Failed	= a_Failed;
		pending.m_Cancelled	= a_Cancelled;
		m_PendingPurchase = pending;
		Unibiller.initiatePurchase(a_ProductID, a_Payload);
	}

	private void OnBillerReady(UnibillState a_State)
	{
		Initialised = a_State != UnibillState.CRITICAL_ERROR;
		Debug.Log("In-app purchases initialised: " + a_State);
		if (OnInitialised != null)
		{
			OnInitialised(Initialised);
		}
	}

	private void OnPurchaseComplete(PurchaseEvent a_Purchase)
	{
		PendingPurchase pending = TakePending(a_Purchase.PurchasedItemId);
		if (pending != null)
		{
			Utils.SafeCall(pending.m_Purchased, a_Purchase.Receipt, a_Purchase.TransactionId);
		}
	}

	private void OnPurchaseFailed(string a_ProductID)
	{
		PendingPurchase pending = TakePending(a_ProductID);
		if (pending != null)
		{
			Utils.SafeCall(pending.m_Failed);
		}
	}

	private void OnPurchaseCancelled(string a_ProductID)
	{
		PendingPurchase pending = TakePending(a_ProductID);
		if (pending != null)
		{
			Utils.SafeCall(pending.m_Cancelled);
		}
	}

	/// <summary>
	/// The waiting purchase if the answer is for its product; it is no longer waiting afterwards.
	/// </summary>
	private PendingPurchase TakePending(string a_ProductID)
	{
		PendingPurchase pending = m_PendingPurchase;
		if (pending == null || pending.m_ProductID != a_ProductID)
		{
			return null;
		}
		m_PendingPurchase = null;
		return pending;
	}
}
