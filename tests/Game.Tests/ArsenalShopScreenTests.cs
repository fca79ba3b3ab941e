/*
 * Builds a minimal HQ menu as a registered scene (a MenuBase with one screen, a PlayerInfoBar, a
 * PopupManager and card templates), wiring private fields with Set, then opens SelectUnitScreen or
 * ShopScreen and checks the cards their lists create. LoadMenu's scene builder assigns m_Menu and
 * m_Templates, so BuildPagedTabs, which puts its page template under m_Templates, can only run
 * inside that builder, and both fields are only usable after LoadMenu returns. The shop tests call
 * InAppPurchases.Create before the scene is built and drive purchases through the store's
 * pretended answers; Dispose resets those answers and localization state for the next test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Picking a unit on SelectUnitScreen (AvailableUnitList), browsing ShopScreen (ShopItemList) and its
/// buy button, with the screens built as the HQ's menu holds them: a MenuBase with the screen, its paged tab list,
/// the page and card templates and a PopupManager; the engine's placeholders fill the art.
/// </summary>
public class ArsenalShopScreenTests : GameTestBase
{
	/// <summary>
	/// Name under which each LoadMenu registers its scene builder before loading it additively.
	/// </summary>
	private const string c_Scene = "ScreenTestScene";

	/// <summary>
	/// Filled by the scene builder; valid only after LoadMenu has loaded the scene.
	/// </summary>
	private MenuBase m_Menu;
	private GameObject m_Templates;

	/// <summary>
	/// Creates a named object parented under a_Parent, which is how every part of the test
	/// hierarchy is built.
	/// </summary>
	private static GameObject Child(GameObject a_Parent, string a_Name)
	{
		GameObject child = new GameObject(a_Name);
		child.transform.parent = a_Parent.transform;
		return child;
	}

	/// <summary>
	/// The parts a paged tab list finds on its object: one grid per tab with its centring helper under a draggable
	/// panel, tab buttons and tab names; and a page template holding a_PerPage cards.
	/// </summary>
	private GameObject[] BuildPagedTabs(UITabControl a_List, int a_Tabs, int a_PerPage)
	{
		GameObject panel = Child(a_List.gameObject, "Panel");
		panel.AddComponent<UIDraggablePanel>();
		// Tab i gets grid "Grid" + i under the draggable panel, checkbox "Tab" + i on the list and
		// name key "Label_Tab" + i; with three tabs that gives Grid0 to Grid2.
		GameObject[] grids = new GameObject[a_Tabs];
		UICheckbox[] buttons = new UICheckbox[a_Tabs];
		string[] names = new string[a_Tabs];
		for (int i = 0; i < a_Tabs; i++)
		{
			grids[i] = Child(panel, "Grid" + i);
			grids[i].AddComponent<UIGrid>();
			grids[i].AddComponent<UICenterOnChild>();
			buttons[i] = Child(a_List.gameObject, "Tab" + i).AddComponent<UICheckbox>();
			names[i] = "Label_Tab" + i;
		}
		Set(a_List, "m_TabButtons", buttons);
		Set(a_List, "m_TabNames", names);
		// Templates hang under m_Templates, outside the menu, so counts over the screen's children
		// see only the cards made from them.
		ElementPage page = Child(m_Templates, "Page").AddComponent<ElementPage>();
		Set(page, "m_Capacity", a_PerPage);
		Set(a_List, "m_PagePrefab", page);
		// The grids are returned rather than set here because each list keeps them in its own
		// field (m_UnitGrids or m_ItemGrids).
		return grids;
	}

	/// <summary>Loads a scene holding the menu with the screen a_AddScreen builds, and a PopupManager.</summary>
	private void LoadMenu(Action<GameObject> a_AddScreen)
	{
		Engine.RegisterScene(c_Scene, delegate()
		{
			m_Templates = new GameObject("Templates");
			GameObject menu = new GameObject("Menu");
			// The info bar gets its scale animation names, an animated rank bar, an Animation
			// component and, for each currency icon, a sprite with a colour tween, all wired by
			// field name.
			PlayerInfoBar bar = Child(menu, "PlayerInfoBar").AddComponent<PlayerInfoBar>();
			Set(bar, "m_ScaleAnims", new[] { "ScaleUp", "ScaleDown" });
			Set(bar, "m_AnimatedRankBar", Child(bar.gameObject, "RankBar").AddComponent<FilledSpriteAnimator>());
			bar.gameObject.AddComponent<Animation>();
			foreach (string icon in new[] { "m_CreditsIcon", "m_CoinsIcon", "m_TrophiesIcon" })
			{
				GameObject iconObject = Child(bar.gameObject, icon);
				Set(bar, icon, iconObject.AddComponent<UISprite>());
				iconObject.AddComponent<UITweenTargetColor>();
			}
			// The screen exists under the menu object before MenuBase is attached, so the menu
			// already has it as a child when its component is added.
			a_AddScreen(Child(menu, "Screen"));
			m_Menu = menu.AddComponent<MenuBase>();

			PopupManager popups = new GameObject("Popups").AddComponent<PopupManager>();
			// The shop's confirmation popup reached later through PopupManager is set here from
			// the ErrorOkCancelPopup resource.
			Set(popups, "m_OkCancelPopup", ClosedPopup("UI/ErrorOkCancelPopup"));
			ShopItemPurchasedPopup gold = Child(popups.gameObject, "GoldPurchased").AddComponent<ShopItemPurchasedPopup>();
			// The gold purchased popup starts inactive, so the gold test can tell it was shown by
			// seeing it active.
			gold.gameObject.SetActive(false);
			Set(popups, "m_GoldPurchasedPopup", gold);
		});
		Application.LoadLevelAdditive(c_Scene);
		// One frame runs after the additive load before the texts are loaded.
		Engine.Tick();
		LoadTexts();
	}

	public override void Dispose()
	{
		// Reset to Cancelled so a Paid answer set by one test does not carry over to the next.
		Unibiller.PretendStoreAnswers(StandInPurchaseAnswer.Cancelled);
		VGLocalization.LocalizationManager.ResetState();
		base.Dispose();
	}

	[Fact]
	public void TheArsenalListsUnitsByClassAndReturnsThePickedSlot()
	{
		Player player = LogInOffline();
		LoadMenu(delegate(GameObject a_Screen)
		{
			AvailableUnitList list = Child(a_Screen, "UnitList").AddComponent<AvailableUnitList>();
			// Three tabs with pages of six cards each.
			Set(list, "m_UnitGrids", BuildPagedTabs(list, 3, 6));
			GameObject card = Child(m_Templates, "UnitCard");
			UnitInfo info = card.AddComponent<UnitInfo>();
			UnitAvailabilityState state = card.AddComponent<UnitAvailabilityState>();
			GameObject name = Child(card, "Name");
			UILabel nameLabel = name.AddComponent<UILabel>();
			Set(info, "m_UnitName", nameLabel);
			Set(state, "m_UnitName", nameLabel);
			Set(state, "m_UnitNameStyle", name.AddComponent<LS_Marcelle_UnitNames>());
			UnitSellInfo sell = Child(card, "Sell").AddComponent<UnitSellInfo>();
			GameObject price = Child(sell.gameObject, "Price");
			UILabel priceLabel = price.AddComponent<UILabel>();
			price.AddComponent<LS_Numbers_General>();
			// The price label's key and the replace token set here are what UnitSellInfo fills to
			// produce the price text checked later.
			priceLabel.localize.key = "Label_ItemPriceCoins";
			Set(sell, "m_SellPrice", priceLabel);
			Set(sell, "m_SellPriceReplace", "Replace_ItemPrice");
			Set(info, "m_UnitSellInfo", sell);
			Set(list, "m_ListItemPrefab", card);
			a_Screen.AddComponent<SelectUnitScreen>();
		});
		GameData.UnitDefinition laser;
		GameData.FindUnitDefinitionForUnitID(10, out laser);
		AvailableUnit[] units = (AvailableUnit[])player.AvailableUnits.Clone();
		// Slot index 5 of the copied array is replaced with a unit of definition 10 before the
		// copy is written back to the player data.
		units[5] = AvailableUnit.CreateWithLevel(laser, 3, 5);
		player.Data.CopyUnits(units);
		int chosen = -1;

		SelectUnitScreen screen = m_Menu.GetScreen<SelectUnitScreen>();
		screen.OpenSelectUnitScreen(player.AvailableUnits, 5, a_Slot => chosen = a_Slot, UnitAvailabilityState.GetStandardUnitAvailability,
			string.Empty, SelectUnitScreen.ESortingType.DescendingRarityAndLevel, null, false, true);
		m_Menu.GoToScreen(screen);

		// The Laser tab, rarest and highest first, the higher ID on a tie: unit 10 (rarity 2), then 1 (arsenal), then 0 (squad).
		AvailableUnitList unitList = screen.GetComponentInChildren<AvailableUnitList>();
		Assert.Equal(0, unitList.ActiveTab);
		UnitInfo[] cards = Get<GameObject[]>(unitList, "m_UnitGrids")[0].GetComponentsInChildren<UnitInfo>();
		Assert.Equal(new[] { "Label_Unit_10", "Label_Unit_1", "Label_Unit_0" },
			Array.ConvertAll(cards, a_Card => Get<UILabel>(a_Card, "m_UnitName").localize.key));
		// Six UnitInfo cards exist under the screen in total; the card template sits outside it.
		Assert.Equal(6, screen.GetComponentsInChildren<UnitInfo>().Length);
		// The squad's unit cannot be picked; the others can.
		Assert.True(Get<GameObject>(cards[2].GetComponent<UnitAvailabilityState>(), "m_NodeToActivateWhenUnavailable").activeSelf);
		Assert.False(Get<GameObject>(cards[0].GetComponent<UnitAvailabilityState>(), "m_NodeToActivateWhenUnavailable").activeSelf);

		// The unit in the second card (Label_Unit_1) sells for 20.
		Assert.Equal("20", Get<UILabel>(cards[1].UnitSellInfo, "m_SellPrice").text);

		Click(cards[1].GetButton());
		// Clicking the second card reports that unit's slot, 3, through the callback.
		Assert.Equal(3, chosen);
	}

	/// <summary>The HQ menu with the shop screen, opened on a_Category; returns the item grids.</summary>
	private GameObject[] OpenShop(int a_Category)
	{
		// The purchase setup is created before the scene, ahead of the shop list being built.
		InAppPurchases.Create();
		LoadMenu(delegate(GameObject a_Screen)
		{
			ShopItemList list = Child(a_Screen, "ItemList").AddComponent<ShopItemList>();
			Set(list, "m_ItemGrids", BuildPagedTabs(list, 4, 4));
			GameObject card = Child(m_Templates, "ItemCard");
			card.AddComponent<ShopItemInfo>();
			Set(list, "m_ListItemPrefab", card);
			a_Screen.AddComponent<ShopScreen>();
		});
		ShopScreen screen = m_Menu.GetScreen<ShopScreen>();
		screen.OpenShopScreen(AnalyticsPurchaseFunnel.ESource.HQ, a_Category);
		m_Menu.GoToScreen(screen);
		ShopItemList itemList = screen.GetComponentInChildren<ShopItemList>();
		// The category passed to OpenShopScreen becomes the active tab.
		Assert.Equal(a_Category, itemList.ActiveTab);
		return Get<GameObject[]>(itemList, "m_ItemGrids");
	}

	[Fact]
	public void TheShopListsItemsByCategoryWithPricesAndBuysFuel()
	{
		Player player = LogInOffline();
		GameObject[] grids = OpenShop(1);

		// Each grid's cards are read as item ids, one array per tab, in the order the list created
		// them.
		string[][] listed = Array.ConvertAll(grids, a_Grid => Array.ConvertAll(a_Grid.GetComponentsInChildren<ShopItemInfo>(), a_Info => a_Info.Item.m_ItemID));
		Assert.Equal(new[] { "gacha_1", "gacha_3", "gacha_1,credits_1000" }, listed[0]);
		Assert.Equal(new[] { "energy_5", "energy_10" }, listed[1]);
		Assert.Equal(new[] { "credits_1000", "credits_5000" }, listed[2]);
		Assert.Equal(new[] { "hc_100", "hc_550" }, listed[3]);

		ShopItemInfo fuel = grids[1].GetComponentsInChildren<ShopItemInfo>()[0];
		int cost;
		string discount;
		Assert.True(fuel.Item.GetCost(player.NowUTC, GameData.ShopItem.ECURRENCYTYPE.Coins, out cost, out discount));
		UILabel costLabel = Get<UILabel>(fuel, "m_Cost");
		Assert.Equal("Label_ItemPriceCoins", costLabel.localize.key);
		Assert.Equal(cost.ToString(), costLabel.text);
		Assert.Equal("UI3d_iconHardCurrency", Get<UISprite>(fuel, "m_CurrencyIcon").spriteName);
		// The discount node is active exactly when GetCost reported a non-empty discount.
		Assert.Equal(!string.IsNullOrEmpty(discount), Get<GameObject>(fuel, "m_DiscountNode").activeSelf);

		// Buy, then confirm on the shop's confirmation popup.
		bool started = false;
		// An attack is started first, so energy is below the maximum that the fuel purchase is
		// then checked to restore.
		player.StartCampaignAttack(GameData.MissionDescriptions[0].MissionID, 0, () => started = true, null);
		RunUntil(() => started);
		int coins = player.Coins;
		Click(fuel.BuyButton);
		OkCancelPopup confirm = PopupManager.Get().ShopConfirmationPopup;
		Assert.True(confirm.gameObject.activeSelf);
		Click(Get<GameObject>(confirm, "m_OkButton"));
		// The purchase completes only after further frames, so the test waits for the coin count
		// to move.
		RunUntil(() => player.Coins != coins);

		Assert.Equal(coins - cost, player.Coins);
		Assert.Equal(GameData.GameValues.MaxEnergy, player.Energy);
	}

	[Fact]
	public void AGoldItemBoughtInTheShopIsPaidThroughTheStoreAndShown()
	{
		Player player = LogInOffline();
		GameObject[] grids = OpenShop(3);
		ShopItemInfo gold = grids[3].GetComponentsInChildren<ShopItemInfo>()[0];
		int coins = player.Coins;
		// The store now answers Paid, so the gold item's purchase goes through instead of being
		// cancelled.
		Unibiller.PretendStoreAnswers(StandInPurchaseAnswer.Paid);

		Click(gold.BuyButton);
		RunUntil(() => player.Coins != coins);

		// The first gold item, hc_100, adds 100 coins.
		Assert.Equal(coins + 100, player.Coins);
		Assert.False(player.HasOutstandingPurchases());
		ShopItemPurchasedPopup popup = PopupManager.Get().GoldPurchasedPopup;
		Assert.True(popup.gameObject.activeSelf);
		// The popup shows the very item that was bought.
		Assert.Same(gold.Item, Get<ShopItemInfo>(popup, "m_ShopItemInfo").Item);
	}
}
