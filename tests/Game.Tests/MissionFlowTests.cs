/*
 * Drives mission flow through the offline player and a menu built by MissionScenes.LoadMenu: each
 * test logs in offline, clicks buttons with Click, waits with RunUntil and reads private state
 * through Get. Scenes a step should load are registered with Engine.RegisterScene, and their
 * builder delegates set a flag or record a name so the wait knows the load happened. Briefing
 * screens are initialised with the player's units before the menu shows them. Campaign, PvP and
 * boss-event starts are checked through MissionLoader.CurrentMission, the game phase and the
 * energy spent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Choosing what to attack, starting a campaign mission (buying fuel when short), a PvP raid and a
/// boss-event stage, retry/next from the in-mission menu, and pausing or abandoning a mission.
/// </summary>
public class MissionFlowTests : PauseTestBase
{
	/// <summary>
	/// Initialises the briefing with the player's units and an empty change callback, sets its
	/// mode, then shows it through the menu, in that order, and returns it for the caller to click
	/// on.
	/// </summary>
	private static MissionScreen ShowBriefing(MenuBase a_Menu, Player a_Player, MissionScreen.EScreenMode a_Mode)
	{
		MissionScreen screen = a_Menu.GetScreen<MissionScreen>();
		screen.Initialise(a_Player.Data.m_AvailableUnits, delegate(int a_Old, int a_New) { }, null);
		screen.SetScreenMode(a_Mode);
		a_Menu.GoToScreen(screen);
		return screen;
	}

	[Fact]
	public void BattleButtonOpensTheRaidBriefingOnAMatchmadeOpponent()
	{
		Player player = LogInOffline();
		MenuBase menu = MissionScenes.LoadMenu();
		MissionScreen briefing = menu.GetScreen<MissionScreen>();
		// The briefing is initialised before the battle button is clicked, because that click
		// leads to it.
		briefing.Initialise(player.Data.m_AvailableUnits, delegate(int a_Old, int a_New) { }, null);
		SelectAttackModeScreen select = menu.GoToScreen<SelectAttackModeScreen>();

		Click(Get<GameObject>(select, "m_BattleButton"));
		Engine.Tick();

		Assert.True(briefing.IsShown);
		Assert.False(select.IsShown);
		Opponent opponent = player.GetAvailableMatchmakingOpponent();
		Assert.NotNull(opponent);
		// Checked by reference: the briefing holds the very opponent object that the player's
		// matchmaking cache returns.
		Assert.Same(opponent, Get<Opponent>(briefing, "m_SelectedOpponent"));
		OpponentInfo info = briefing.GetComponentInChildren<OpponentInfo>();
		Assert.Equal(opponent.UserName, Get<UILabel>(info, "m_OpponentName").text);
		UILabel cost = Get<UILabel>(briefing, "m_EnergyCostLabel");
		// The cost label shows the PvP mission type's energy cost at full alpha.
		Assert.Equal(GameData.GetMissionType(GameData.EMissionType.PVP).m_EnergyCost.ToString(), cost.text);
		Assert.Equal(1f, cost.alpha);

		// Refresh claims the shown opponent: the cache empties, and within the 5 s cooldown none is fetched.
		Click(Get<Button3D>(briefing, "m_OpponentRefresh").gameObject);
		Assert.Null(player.GetAvailableMatchmakingOpponent());
		Assert.Null(Get<Opponent>(briefing, "m_SelectedOpponent"));
		// Waits up to 200 ticks for the refresh flag, so the second click comes after the cooldown
		// and must fetch a new opponent.
		RunUntil(() => Get<bool>(briefing, "m_RefreshEnabled"), 200);
		Click(Get<Button3D>(briefing, "m_OpponentRefresh").gameObject);
		Assert.NotNull(Get<Opponent>(briefing, "m_SelectedOpponent"));
	}

	[Fact]
	public void PlayWithTooLittleFuelBuysFuelThenLoadsTheRoute()
	{
		Player player = LogInOffline();
		MenuBase menu = MissionScenes.LoadMenu();
		bool routeBuilt = false;
		// The builder only sets a flag, so RunUntil below ends once the route scene has been
		// loaded.
		Engine.RegisterScene("route01", delegate() { routeBuilt = true; });
		GameData.MissionDefinition mission;
		Assert.True(GameData.FindMissionForID(1, out mission));
		MissionScreen screen = ShowBriefing(menu, player, MissionScreen.EScreenMode.Campaign);
		screen.SetMission(mission);
		// With no energy the play click cannot start the mission and opens the energy popup
		// instead.
		MissionScenes.SetEnergy(player, 0);
		int coins = player.Coins;

		Click(Get<GameObject>(screen, "m_PlayButton"));
		EnergyPopup popup = PopupManager.Get().EnergyPopup;
		Assert.True(popup.IsActive());
		GameData.ShopItem fuel = Get<GameData.ShopItem>(popup, "m_EnergyItem");
		int price;
		// The price is read from the popup's own item in coins at the player's current UTC time,
		// so the expected coin drop uses the same pricing as the purchase.
		fuel.GetCost(player.NowUTC, GameData.ShopItem.ECURRENCYTYPE.Coins, out price);
		Click(Get<GameObject>(popup, "m_BuyButton"));
		RunUntil(() => routeBuilt);

		Assert.False(popup.IsActive());
		// The purchase costs exactly that price: with 100 coins and a price of 30, 70 would
		// remain.
		Assert.Equal(coins - price, player.Coins);
		// energy_5 bought 5, the campaign start spent its cost of 1.
		Assert.Equal(4, player.Energy);
		CampaignPlayableMission loaded = Assert.IsType<CampaignPlayableMission>(MissionLoader.CurrentMission);
		Assert.Equal(1, loaded.MissionID);
		AvailableUnit enemy;
		Assert.True(loaded.GetAvailableUnitOnSlot(1, out enemy));
		Assert.Equal(402, enemy.m_UnitDefinition.m_UnitID);
		Assert.Equal(LoadLevelUtil.EGamePhase.Campaign, LoadLevelUtil.GetGamePhase());
		Assert.Equal("route01", Application.loadedLevelName);
	}

	[Fact]
	public void RaidPlayStartsTheAttackOnTheOpponentsBase()
	{
		Player player = LogInOffline();
		MenuBase menu = MissionScenes.LoadMenu();
		List<string> scenes = new List<string>();
		// Each builder appends its scene name, so the list keeps the load order and its count ends
		// the wait.
		Engine.RegisterScene(LoadLevelUtil.PlayerBaseSceneName, delegate() { scenes.Add(LoadLevelUtil.PlayerBaseSceneName); });
		Engine.RegisterScene(LoadLevelUtil.BaseAttackSceneName, delegate() { scenes.Add(LoadLevelUtil.BaseAttackSceneName); });
		MissionScreen screen = ShowBriefing(menu, player, MissionScreen.EScreenMode.PVP);
		Opponent opponent = Get<Opponent>(screen, "m_SelectedOpponent");
		int energy = player.Energy;

		Click(Get<GameObject>(screen, "m_PlayButton"));
		RunUntil(() => scenes.Count == 2);

		// The player's base loads before the base attack scene.
		Assert.Equal(new[] { LoadLevelUtil.PlayerBaseSceneName, LoadLevelUtil.BaseAttackSceneName }, scenes);
		Assert.Equal(LoadLevelUtil.EGamePhase.PvP, LoadLevelUtil.GetGamePhase());
		PVPPlayableMission raid = Assert.IsType<PVPPlayableMission>(MissionLoader.CurrentMission);
		Assert.Equal(opponent.UserID, raid.OpponentUserId);
		Assert.Equal(opponent.Rank, raid.OpponentPlayerData.m_Rank);
		Assert.NotNull(raid.RaidDistricts);
		Assert.Equal(3, raid.SquadUnits.Length);
		// Starting the raid spends the PvP mission type's energy cost and nothing more.
		Assert.Equal(energy - GameData.GetMissionType(GameData.EMissionType.PVP).m_EnergyCost, player.Energy);
	}

	[Fact]
	public void EventButtonBriefsTheBossStageAndPlayLoadsItsRoute()
	{
		Player player = LogInOffline();
		MenuBase menu = MissionScenes.LoadMenu();
		bool routeBuilt = false;
		// The boss stage's route scene is registered so that its build flag ends the wait below.
		Engine.RegisterScene("route02", delegate() { routeBuilt = true; });
		EventBriefingScreen briefing = menu.GetScreen<EventBriefingScreen>();
		briefing.Initialise(player.Data.m_AvailableUnits, delegate(int a_Old, int a_New) { }, null);
		SelectAttackModeScreen select = menu.GoToScreen<SelectAttackModeScreen>();
		Click(Get<GameObject>(select, "m_EventButton"));
		Engine.Tick();

		Assert.True(briefing.IsShown);
		int stage = player.GetCurrentBossStage(player.NowUTC);
		// A fresh offline player is at stage 1 of the active boss event.
		Assert.Equal(1, stage);
		GameData.BossEvent bossEvent = GameData.GetActiveBossEvent(player.NowUTC);
		// The expected cost comes from the event's stage definition, not from a mission type.
		int cost = bossEvent.GetEventStage(stage).m_RequiredEnergy;
		Assert.Equal(cost.ToString(), Get<UILabel>(briefing, "m_EnergyCostLabel").text);
		int energy = player.Energy;

		Click(Get<GameObject>(briefing, "m_PlayButton"));
		RunUntil(() => routeBuilt);

		EventPlayableMission mission = Assert.IsType<EventPlayableMission>(MissionLoader.CurrentMission);
		// The mission ID is the event start ID offset by the stage, so stage 1 gives start ID plus
		// 1.
		Assert.Equal(EventPlayableMission.m_EventMissionStartID + stage, mission.MissionID);
		Assert.Same(bossEvent, mission.BossEvent);
		Assert.Null(mission.Ally);
		Assert.Equal(LoadLevelUtil.EGamePhase.BossEvent, LoadLevelUtil.GetGamePhase());
		Assert.Equal(energy - cost, player.Energy);
	}

	[Fact]
	public void RetryAndNextOpenTheBriefingOfTheSameOrTheNextMission()
	{
		Player player = LogInOffline();
		MenuBase menu = MissionScenes.LoadMenu();
		MissionScreen briefing = menu.GetScreen<MissionScreen>();
		briefing.Initialise(player.Data.m_AvailableUnits, delegate(int a_Old, int a_New) { }, null);
		GameData.MissionDefinition last;
		Assert.True(GameData.FindMissionForID(player.LastUnlockedMissionID, out last));
		// The played mission is the player's last unlocked campaign mission, with the player's
		// squad.
		CampaignPlayableMission played = new CampaignPlayableMission(last, MissionScenes.SquadOf(player), null);
		RetryNextFlow flow = new RetryNextFlow();
		// Before Init gives the flow a menu, even a retry is refused.
		Assert.False(flow.OpenMissionScreen(played, false));
		flow.Init(menu);

		// Next is refused while the next mission is locked; winning the last unlocked mission unlocks it.
		Assert.False(flow.OpenMissionScreen(played, true));
		bool finished = false;
		// Reports a won completion of the last unlocked mission; its callback sets the flag the
		// wait polls, so the unlock has landed before next is tried again.
		player.MissionCompleted(played, 100, 0, 0, 0, true, 0, new int[0], 3, 3, 0, (a_Result, a_Challenges) => finished = true);
		RunUntil(() => finished);
		Assert.True(flow.OpenMissionScreen(played, true));
		Assert.True(briefing.IsShown);
		// Next selects the mission whose ID is one higher: a last unlocked ID of 1 briefs mission
		// 2.
		Assert.Equal(last.MissionID + 1, Get<GameData.MissionDefinition>(briefing, "m_SelectedMission").MissionID);

		Assert.True(flow.OpenMissionScreen(played, false));
		// Retry selects the same definition object that was played.
		Assert.Same(last, Get<GameData.MissionDefinition>(briefing, "m_SelectedMission"));

		GameData.BossEvent bossEvent = GameData.GetActiveBossEvent(player.NowUTC);
		// An event mission routes to the event briefing instead, and the campaign briefing is
		// hidden.
		Assert.True(flow.OpenMissionScreen(new EventPlayableMission(bossEvent, 1, MissionScenes.SquadOf(player), null, null), true));
		Assert.True(menu.GetScreen<EventBriefingScreen>().IsShown);
		Assert.False(briefing.IsShown);
	}

	[Fact]
	public void PauseStopsTimeAndInputAndQuittingReportsAnAbortedLoss()
	{
		Player player = LogInOffline();
		MenuBase menu = MissionScenes.LoadMenu();
		// The input manager sits on the PauseManager object, and its enabled flag shows whether
		// input is blocked.
		InputManager input = GameObject.Find("PauseManager").GetComponent<InputManager>();
		CampaignPlayableMission mission = MissionScenes.HoldMission(player, 1);
		// The scale is saved so that resuming is checked against this value rather than an assumed
		// 1.
		float scale = Time.timeScale;

		// HudScreen's pause button.
		PauseScreen pause = menu.GoToScreen<PauseScreen>();
		pause.PauseGame();
		Assert.True(PauseManager.IsPaused());
		Assert.Equal(0f, Time.timeScale);
		Assert.False(Get<bool>(input, "m_Enabled"));
		// Home asks first; the scene's OK/Cancel popup shows the HQ warning.
		Click(pause.HomeButton);
		OkCancelPopup confirm = PopupManager.Get().OkCancelPopup;
		Assert.True(confirm.IsActive());
		// Backing out of the pause screen resumes: the pause flag clears, and time scale and input
		// come back.
		pause.BackPressed();
		Assert.False(PauseManager.IsPaused());
		Assert.Equal(scale, Time.timeScale);
		Assert.True(Get<bool>(input, "m_Enabled"));

		int credits = player.Credits;
		int unlocked = player.LastUnlockedMissionID;
		MissionCompletedResult result = null;
		// Quitting reports the mission as lost: credits and the last unlocked mission stay as they
		// were, and no rewards come back.
		player.MissionQuit(mission, a_Result => result = a_Result);
		RunUntil(() => result != null);
		Assert.Equal(credits, player.Credits);
		Assert.Equal(unlocked, player.LastUnlockedMissionID);
		Assert.Empty(result.m_MissionRewards);
	}

	[Fact]
	public void TheChapterGridBuildsAndSelectsTheLastUnlockedMissionOfEachPage()
	{
		Player player = LogInOffline();
		AvailableMissionsList list = null;
		// The scene builds the list's prefabs by hand: a chapter page of capacity 20 with its own
		// grid, a background with a Diffuse material, a mission item with checkbox, medal and
		// label, and a page indicator with its four sprite prefabs.
		Engine.RegisterScene("test_missions", delegate()
		{
			GameObject root = new GameObject("SelectMission");
			UIGrid grid = Add<UIGrid>("Grid", root);
			ElementPage page = Add<ElementPage>("ChapterPagePrefab", root);
			Set(page, "m_Capacity", 20);
			Set(page, "m_Grid", Add<UIGrid>("PageGrid", page.gameObject));
			ChapterPage chapter = page.gameObject.AddComponent<ChapterPage>();
			MeshRenderer background = Add<MeshRenderer>("ChapterBG", page.gameObject);
			background.sharedMaterial = new Material(Shader.Find("Diffuse"));
			Set(chapter, "m_ChapterBGGraphic", background.gameObject);
			GameObject item = new GameObject("MissionItem");
			item.AddComponent<UICheckbox>();
			item.AddComponent<MedalItem>();
			Add<UILabel>("Label", item);
			PageIndicator indicator = Add<PageIndicator>("PageIndicator", root);
			foreach (string field in new[] { "m_BeginSpritePrefab", "m_EndSpritePrefab", "m_MiddleSpritePrefab", "m_IndicatorSpritePrefab" })
			{
				Set(indicator, field, Add<UISprite>(field, indicator.gameObject));
			}
			list = root.AddComponent<AvailableMissionsList>();
			Set(list, "m_PageIndicator", indicator);
			Set(list, "m_CampaignList", grid);
			Set(list, "m_MissionPagePrefab", page);
			Set(list, "m_MissionItemPrefab", item);
		});
		Application.LoadLevel("test_missions");
		// One tick after the load lets the new scene's objects start before the grid is recreated.
		Engine.Tick();

		// As SelectMissionScreen.OnShown does.
		list.RecreateGridMissions();

		// A fresh player has mission 1 unlocked: one chapter page, mission 1 selected and checked on it.
		GameData.MissionDefinition first;
		Assert.True(GameData.FindMissionForID(1, out first));
		// Exactly one mission is selected, the same definition object as mission 1.
		Assert.Same(first, Assert.Single(Get<List<GameData.MissionDefinition>>(list, "m_SelectedMissions")));
		// The checkbox map is keyed by mission definition, and mission 1's box is checked.
		Assert.True(Get<Dictionary<GameData.MissionDefinition, UICheckbox>>(list, "m_MissionToCheckbox")[first].isChecked);
	}
}
