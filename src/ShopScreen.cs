/*
 * Runs the shop menu. It lists shop items and, when an item's buy button is pressed, checks price,
 * availability, currency and credit capacity before handing the purchase to UICommon, with
 * callbacks that refresh the list and show result popups. Initialise must run first to supply the
 * player's units, the base update provider and the sell provider, which are passed on to the sell
 * page. Each OpenShopScreen call starts an analytics purchase funnel, which the buy path advances,
 * completes or cancels, and records a tab to switch to on the next list refresh. The list is
 * rebuilt when the screen is shown, when in-app purchases finish initialising, and after each
 * purchase attempt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class handles the controls for the Shop menu.
/// </summary>
public sealed class ShopScreen : ScreenBase
{
	/// <summary>
	/// Sells the unit in the given slot and, on success, calls back with the challenges the sale
	/// newly completed.
	/// </summary>
	public delegate void SellUnitProvider( int a_SellUnitID, Action<List<ChallengeProgress>> a_Succes );

	// Constants
	private const int CreditsCategoryIndex = 1;
	/// <summary>
	/// Tab indexes passed to ShopItemList.SwitchTab when a not-enough-currency popup sends the
	/// player off to get more of that currency.
	/// </summary>
	private const int CoinsCategoryIndex = 2;

	// Components
	[SerializeField]
	private ShopSellPage m_ShopSellPage;

	[SerializeField]
	private GameObject m_ShopSellTabButton;

	// From inspector variables
	[SerializeField]
	private string m_ItemBoughtTitleLocalisedLabel = "Label_SupplyDrop";

	[SerializeField]
	private string m_ItemNotAvailableLabel = "Label_ItemUnavailable";

	[SerializeField]
	private string m_ItemNotAvailableTitleLabel = "Label_Warning";

	[SerializeField]
	private string m_ItemNotAvailableOkLabel = "Button_OK";

	[SerializeField]
	private string m_ItemCostIncreasedLabel = "Label_ItemPriceChanged";

	[SerializeField]
	private string m_ItemCostIncreasedTitleLabel = "Label_Warning";

	[SerializeField]
	private string m_ItemCostIncreasedOkLabel = "Button_OK";

	[SerializeField]
	private string m_MaximumCapacityLabel = "Label_AlreadyMaximumSteel";

	[SerializeField]
	private string m_MaximumCapacityTitleLabel = "Label_Warning";

	[SerializeField]
	private string m_MaximumCapacityOkLabel = "Button_OK";

	[SerializeField]
	private string m_WastingCreditsLabel = "Label_SteelLostInPurchase";

	[SerializeField]
	private string m_WastingCreditsTitleLabel = "Label_Confirmation";

	[SerializeField]
	private string m_WastingCreditsOkLabel = "Button_Cancel";

	[SerializeField]
	private string m_WastingCreditsCancelLabel = "Button_Cancel";

	[SerializeField]
	private string m_NotEnoughCoinsLabel = "Label_NotEnoughCoins";

	[SerializeField]
	private string m_NotEnoughCoinsTitleLabel = "Label_NotEnoughCoins_Title";

	[SerializeField]
	private string m_NotEnoughCreditsLabel = "Label_NotEnoughSteel";

	[SerializeField]
	private string m_NotEnoughCreditsTitleLabel = "Label_NotEnoughSteel_Title";

	[SerializeField]
	private string m_NotEnoughCurrencyOkLabel = "Button_OK";

	[SerializeField]
	private string m_NotEnoughCurrencyCancelLabel = "Button_Cancel";

	[SerializeField]
	private string m_ArsenalOverflowTitleLabel = "Label_ArsenalOverflow_Title";

	[SerializeField]
	private string m_ArsenalOverflowLabel = "Label_ArsenalOverflow";

	[SerializeField]
	private string m_ArsenalOverflowOkLabel = "Button_OK";

	// Variables
	private BaseEditor.BaseUpdateProvider m_BaseUpdateProvider;
	private ShopItemList m_ItemList;
	/// <summary>
	/// The time the list was last built for; BuyClicked compares each price at this time with the
	/// price at the click, so a change in between is caught.
	/// </summary>
	private DateTime m_DisplayTime;
	private AvailableUnit[] m_AvailableUnits;
	/// <summary>
	/// Decides which units the sell page may choose; set by OpenShopScreen and cleared by
	/// BackPressed.
	/// </summary>
	private UnitAvailabilityState.AvailableDelegate m_AvailabilityDelegate;
	/// <summary>
	/// Guards the OnInitialised subscription, so repeated shows add only one handler and a second
	/// unsubscribe after hide or destroy does nothing.
	/// </summary>
	private bool m_SubscribedToIAPInitialised = false;
	private AnalyticsPurchaseFunnel m_PurchaseFunnel;
	/// <summary>
	/// The tab to switch to on the next RefreshList; -1 means none, and the value is reset to -1
	/// after each switch.
	/// </summary>
	private int m_DestinationCategory = -1;

	// Properties
	private OkCancelPopup ItemNotBuyablePopup		{ get { return PopupManager.Get().OkPopup; } }
	/// <summary>
	/// These properties return the same shared OkPopup or OkCancelPopup instance from PopupManager;
	/// only the property name marks the use.
	/// </summary>
	private OkCancelPopup ArsenalWarningPopup		{ get { return PopupManager.Get().OkPopup; } }
	private OkCancelPopup WastingWarningPopup		{ get { return PopupManager.Get().OkCancelPopup; } }
	private OkCancelPopup NotEnoughCurrencyPopup	{ get { return PopupManager.Get().OkCancelPopup; } }
	private OkCancelPopup OverflowArsenalPopup	{ get { return PopupManager.Get().OkPopup; } }

	public bool IsInitialised
	{
		get;
		private set;
	}

	/// <summary>
	/// Must be called before the screen is used: SelectSellUnit reads m_AvailableUnits and the buy
	/// path passes m_BaseUpdateProvider to UICommon.BuyItem.
	/// </summary>
	public void Initialise( AvailableUnit[] a_AvailableUnits, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, SellUnitProvider a_SellUnitProvider )
	{
		m_AvailableUnits = a_AvailableUnits;
		m_BaseUpdateProvider = a_BaseUpdateProvider;
		m_ShopSellPage.PrepareShowSellPage( SelectSellUnit, a_SellUnitProvider );
		IsInitialised = true;
	}

	public void OpenShopScreen( AnalyticsPurchaseFunnel.ESource a_Source, int a_DestinationCategory = 0, bool a_AllowSell = true )
	{
		BeginPurchaseFunnel( a_Source, false );

		// With the default of 0, the next refresh switches to tab index 0.
		m_DestinationCategory = a_DestinationCategory;
		m_AvailabilityDelegate = UnitAvailabilityState.GetStandardUnitAvailability;
		UICommon.SetButtonEnabled( m_ShopSellTabButton, a_AllowSell );
	}

	public void OpenShopScreen( AnalyticsPurchaseFunnel.ESource a_Source, int a_DestinationCategory, UnitAvailabilityState.AvailableDelegate a_AvailabilityDelegate, bool a_AllowSell = true )
	{
		BeginPurchaseFunnel( a_Source, false );

		m_DestinationCategory = a_DestinationCategory;
		// The caller's delegate is passed as an extra argument into the standard availability
		// test, not used in place of it.
		m_AvailabilityDelegate = delegate(AvailableUnit a_AvailableUnit, out string a_Reason)
		{
			return UnitAvailabilityState.GetStandardUnitAvailability( a_AvailableUnit, out a_Reason, a_AvailabilityDelegate );
		};
		UICommon.SetButtonEnabled( m_ShopSellTabButton, a_AllowSell );
	}

	protected override void Awake()
	{
		base.Awake();
		// The list is looked up once; if it is found, its buy callback is routed to BuyClicked,
		// otherwise an error is logged.
		m_ItemList = GetComponentInChildren<ShopItemList>();

		if( m_ItemList == null )
		{
			UnityEngine.Debug.LogError( "Couldn't find item list element" );
		}
		else
		{
			m_ItemList.SetCallbacks( BuyClicked, null );
		}
	}

	protected override void OnShown()
	{
		SubscribeToIAPInitialised();
		// Rebuilds at the current player time, so m_DisplayTime matches the prices the player is
		// shown.
		RefreshList(Player.Get().NowUTC);
	}

	protected override void OnHidden()
	{
		UnsubscribeFromIAPInitialised();
	}

	private void OnDestroy()
	{
		// The subscription flag makes this a no-op when OnHidden has already unsubscribed.
		UnsubscribeFromIAPInitialised();
	}

	private void SubscribeToIAPInitialised()
	{
		if (!m_SubscribedToIAPInitialised)
		{
			m_SubscribedToIAPInitialised = true;
			InAppPurchases.Instance.OnInitialised += OnIAPInitialised;
		}
	}

	private void UnsubscribeFromIAPInitialised()
	{
		if (m_SubscribedToIAPInitialised)
		{
			m_SubscribedToIAPInitialised = false;
			InAppPurchases.Instance.OnInitialised -= OnIAPInitialised;
		}
	}

	private void BuyClicked(ShopItemInfo a_ItemInfo)
	{
		// Get item info
		GameData.ShopItem item = a_ItemInfo.Item;

		// Track analytics event
		m_PurchaseFunnel.SetItemID(item.m_ItemID);

		// If we are buying with gold, do that and return
		if (item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS)
		{
			// Analytics
			m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Select_Item);

			// Hard-currency items go through their own purchase flow and skip all the cost and
			// capacity checks below.
			UICommon.RequestHardCurrencyPurchase(item, OnBuyHardCurrencyFinished);
			return;
		}

		int cost = 0;
		DateTime buyTime = Player.Get().NowUTC;

		// Check if there are several collections (EXTREMELY UNLIKELY)
		if (item.HasMultipleCosts)
		{
			UnityEngine.Debug.LogError( string.Format( "ShopScreen.BuyClicked(): Trying to buy item {0} which has multiple currencies", item.m_ItemID ) );
			return;
		}

		// Get buy information
		bool isAvailable = item.GetCost( buyTime, GameData.ShopItem.ECURRENCYTYPE.None, out cost );
		// isAvailable asks for a price in any currency. isEqualOrCheaper compares the price at
		// m_DisplayTime, when the list was drawn, with the price now.
		bool isEqualOrCheaper = item.IsNewTimeEqualOrCheaper( m_DisplayTime, buyTime, GameData.ShopItem.ECURRENCYTYPE.None );

		// Can we afford with coins?
		if( item.GetCost( buyTime, GameData.ShopItem.ECURRENCYTYPE.Coins, out cost ) )
		{
			if( cost > Player.Get().Coins )
			{
				// Analytics
				m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Select_Item_NotEnough);

				// Show popup
				NotEnoughCurrencyPopup.ActivateWithTitle( m_NotEnoughCoinsTitleLabel, m_NotEnoughCoinsLabel, m_NotEnoughCurrencyOkLabel, m_NotEnoughCurrencyCancelLabel,
					delegate
					{
						// Analytics
						BeginPurchaseFunnel(AnalyticsPurchaseFunnel.ESource.Shop, true);

						// Pressing OK starts a new upsell funnel before jumping to the coins tab,
						// so the coin purchase is tracked separately.
						GoToCategory( buyTime, CoinsCategoryIndex );
					},
					CancelPurchaseFunnel
				);
				return;
			}
		}

		// Can we afford with credits?
		else if( item.GetCost( buyTime, GameData.ShopItem.ECURRENCYTYPE.Credits, out cost ) )
		{
			if( !Player.Get().CanAffordWithCredits( cost ) )
			{
				NotEnoughCurrencyPopup.ActivateWithTitle( m_NotEnoughCreditsTitleLabel, m_NotEnoughCreditsLabel, m_NotEnoughCurrencyOkLabel, m_NotEnoughCurrencyCancelLabel,
					delegate
					{
						// Unlike the coin case, no new funnel begins before switching to the
						// credits tab.
						GoToCategory( buyTime, CreditsCategoryIndex );
					},
					CancelPurchaseFunnel
				);
				return;
			}
		}

		// Credit items are refused at full capacity and warned about when they would overflow.
		// Example: Credits 900, MaxCredits 1000 and m_Amount 200 give 1100 > 1000, so the warning
		// shows; with Credits at 1000 the first branch refuses the purchase.
		if( item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.CREDITS )
		{
			if( Player.Get().Credits >= Player.Get().MaxCredits )
			{
				ItemNotBuyablePopup.ActivateWithTitle( m_MaximumCapacityTitleLabel, m_MaximumCapacityLabel, m_MaximumCapacityOkLabel, null );
				return;
			}
			else if( item.m_Amount + Player.Get().Credits > Player.Get().MaxCredits )
			{
				WastingWarningPopup.ActivateWithTitle( m_WastingCreditsTitleLabel, m_WastingCreditsLabel, m_WastingCreditsOkLabel, m_WastingCreditsCancelLabel,
					delegate
					{
						// Accepting the warning counts as confirmation, so BuyItem is told not to
						// ask again.
						PurchaseIfAvailable( item, buyTime, isAvailable, isEqualOrCheaper, false );
					} );
				return;
			}
		}

		PurchaseIfAvailable( item, buyTime, isAvailable, isEqualOrCheaper, true );
	}

	private void PurchaseIfAvailable( GameData.ShopItem a_Item, DateTime a_BuyTime, bool a_IsAvailable, bool a_IsEqualOrCheaper, bool a_RequireConfirmation )
	{
		// Both flags must hold; an unavailable item reports unavailability even if its price also
		// rose.
		bool isAvailable = a_IsAvailable && a_IsEqualOrCheaper;
		if( isAvailable )
		{
			// For tracking
			m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Select_Item);

			UICommon.BuyItem( m_BaseUpdateProvider, a_BuyTime, PopupManager.Get().RewardPopup, ArsenalWarningPopup, m_ItemBoughtTitleLocalisedLabel, OwnerMenu.PlayerInfoBar, a_Item, a_RequireConfirmation, OnBuyFinished, CancelPurchaseFunnel, OnBuyError );
		}
		else
		{
			if( !a_IsAvailable )
			{
				ItemNotBuyablePopup.ActivateWithTitle( m_ItemNotAvailableTitleLabel, m_ItemNotAvailableLabel, m_ItemNotAvailableOkLabel, null );
			}
			else if( !a_IsEqualOrCheaper )
			{
				ItemNotBuyablePopup.ActivateWithTitle( m_ItemCostIncreasedTitleLabel, m_ItemCostIncreasedLabel, m_ItemCostIncreasedOkLabel, null );
			}
			// Refreshing at the click time moves m_DisplayTime forward, so the next click is
			// compared against the prices now shown.
			RefreshList( a_BuyTime );
		}
	}

	private void SelectSellUnit(int a_InitialUnitSlotID, Action<int, AvailableUnit> a_SelectCallback)
	{
		SelectUnitScreen selectUnitScreen = OwnerMenu.GetScreen<SelectUnitScreen>();
		// The chosen slot ID is used as an index into m_AvailableUnits, and the slot and unit are
		// handed back to the sell page's callback.
		selectUnitScreen.OpenSelectUnitScreen
		(
			m_AvailableUnits,
			a_InitialUnitSlotID,
			(int unitSlotID) => a_SelectCallback.Invoke( unitSlotID, m_AvailableUnits[unitSlotID] ),
			m_AvailabilityDelegate,
			string.Empty,
			SelectUnitScreen.ESortingType.AscendingRarityAndLevel,
			null
		);
		OwnerMenu.GoToScreen( selectUnitScreen );
	}

	private void GoToCategory( DateTime a_DateTime, int a_DestinationCategory )
	{
		m_DestinationCategory = a_DestinationCategory;
		RefreshList( a_DateTime );
	}

	private void RefreshList(DateTime a_DateTime)
	{
		m_DisplayTime = a_DateTime;
		// Filter entries without a department
		m_ItemList.SetItemList(Array.FindAll(GameData.ShopItems, delegate(GameData.ShopItem item) { return item.m_Category >= 0; }), m_DisplayTime);

		if( m_DestinationCategory >= 0 )
		{
			m_ItemList.SwitchTab( m_DestinationCategory );
			// Resetting makes the tab switch happen once, so later refreshes keep whatever tab the
			// player has chosen.
			m_DestinationCategory = -1;
		}
	}

	private void OnIAPInitialised(bool a_Initialised)
	{
		Player player;
		// The list is rebuilt only when a player instance is available.
		if (Player.TryGetInstance(out player))
		{
			RefreshList(player.NowUTC);
		}
	}

	private void OnBuyError( ServerAPI.EErrorCode a_Reason )
	{
		// Whatever the error code, the arsenal overflow popup is shown and the funnel is
		// cancelled.
		OverflowArsenalPopup.ActivateWithTitle( m_ArsenalOverflowTitleLabel, m_ArsenalOverflowLabel, m_ArsenalOverflowOkLabel, null );
		CancelPurchaseFunnel();
	}

	private void OnBuyFinished(GameData.ShopItem a_Item, List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		// Completing the funnel also starts a fresh one, so a later purchase in the same visit is
		// tracked on its own.
		CompletePurchaseFunnel();

		DateTime now = Player.Get().NowUTC;
		RefreshList(now);

		Action a_PopupCompletedAction = () =>
		{
			Popups.ShowChallengeCompletePopups( a_NewlyCompletedChallenges, null, null );
		};

		// For credit and coin items, the challenge popups wait until the purchased popup finishes;
		// other items show them at once.
		if (a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.CREDITS || a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS)
		{
			PopupManager.Get().SteelPurchasedPopup.Activate(a_Item, now, a_PopupCompletedAction);
		}
		else
		{
			a_PopupCompletedAction();
		}
	}


	private void OnBuyHardCurrencyFinished(GameData.ShopItem a_Item, bool a_Success)
	{
		// The info bar and list are refreshed whether or not the purchase succeeded.
		OwnerMenu.PlayerInfoBar.SetValuesFromPlayer(false);

		DateTime now = Player.Get().NowUTC;
		RefreshList(now);

		if (a_Success)
		{
			CompletePurchaseFunnel();
			PopupManager.Get().GoldPurchasedPopup.Activate(a_Item, now);
		}
		else
		{
			CancelPurchaseFunnel();
		}
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();
		// Cleared so that the next OpenShopScreen must set a fresh delegate and funnel.
		m_AvailabilityDelegate = null;
		m_PurchaseFunnel = null;
	}

	private void BeginPurchaseFunnel(AnalyticsPurchaseFunnel.ESource a_Source, bool a_IsUpsell)
	{
		// Replaces any current funnel without marking it completed or cancelled.
		m_PurchaseFunnel = new AnalyticsPurchaseFunnel(a_Source, a_IsUpsell);
		m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Enter_Shop);
	}

	private void CompletePurchaseFunnel()
	{
		m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
		m_PurchaseFunnel.MarkCompleted();

		BeginPurchaseFunnel(AnalyticsPurchaseFunnel.ESource.Completed_Shop, false);
	}

	private void CancelPurchaseFunnel()
	{
		m_PurchaseFunnel.MarkCancel();
	}
}
