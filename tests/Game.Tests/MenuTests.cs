using UnityEngine;
using Xunit;

/// <summary>
/// Menu screens (MenuBase with ScreenBase screens, GoToScreen, back, titles, the player bar), the player
/// status bar (PlayerInfoBar's values from the player, ticking on unscaled time) and the combat log, stats and
/// help screens opened from ManagePlayerScreen.
/// </summary>
public class MenuTests : UiTestBase
{
	private MenuBase m_Menu;
	private PlayerInfoBar m_Bar;
	private UILabel m_CreditsLabel;
	private ManagePlayerScreen m_Manage;
	private StatsScreen m_Stats;
	private HelpScreen m_Help;
	private UILabel m_AttackWins;
	private DefenseResultInfo[] m_Rows;
	private GameObject[] m_RowBackgrounds;
	private HelpElement[] m_HelpTexts;

	public MenuTests()
	{
		SetStatic(typeof(TutorialUtils), "m_GuidesEnabled", -1);
		TutorialUtils.ClearGuideQueue();
	}

	public override void Dispose()
	{
		TutorialUtils.ClearGuideQueue();
		base.Dispose();
	}

	/// <summary>A menu as the HQ scene holds it: the bar and the screens under the menu.</summary>
	private Player BuildMenu()
	{
		Player player = LogInOffline();
		LoadTexts();
		BuildScene(() =>
		{
			m_Menu = Add<MenuBase>("Menu");
			m_Bar = Add<PlayerInfoBar>("PlayerInfoBar", m_Menu.gameObject);
			m_Bar.gameObject.AddComponent<Animation>();
			Set(m_Bar, "m_ScaleAnims", new[] { "ScaleUp", "ScaleDown" });
			m_CreditsLabel = Add<UILabel>("Credits", m_Bar.gameObject);
			m_CreditsLabel.localize.key = "Replace_Credits";
			Set(m_Bar, "m_CreditsLabel", m_CreditsLabel);
			UISprite icon = Add<UISprite>("CreditsIcon", m_Bar.gameObject);
			icon.gameObject.AddComponent<UITweenTargetColor>();
			Set(m_Bar, "m_CreditsIcon", icon);
			Set(m_Bar, "m_AnimatedRankBar", Add<FilledSpriteAnimator>("RankBar", m_Bar.gameObject));

			m_Manage = Add<ManagePlayerScreen>("Manage", m_Menu.gameObject);
			Set(m_Manage, "m_Title", "$Commander");
			Set(m_Manage, "m_WantsPlayerBar", true);

			m_Stats = Add<StatsScreen>("Stats", m_Menu.gameObject);
			Set(m_Stats, "m_Title", "$Statistics");
			Set(m_Stats, "m_WantsPlayerBar", true);
			m_AttackWins = Add<UILabel>("AttackWins", m_Stats.gameObject);
			m_AttackWins.localize.key = "Replace_NumWins";
			Set(m_Stats, "m_LabelAttackWins", m_AttackWins);
			m_Rows = new[] { Row("Row0"), Row("Row1") };
			m_RowBackgrounds = new[] { new GameObject("Bg0"), new GameObject("Bg1") };
			Set(m_Stats, "m_Elements", m_Rows);
			Set(m_Stats, "m_ElementBackgrounds", m_RowBackgrounds);

			m_Help = Add<HelpScreen>("Help", m_Menu.gameObject);
			Set(m_Help, "m_IsModal", true);
			Set(m_Help, "m_TextsOffset", 5f);
			m_HelpTexts = new[] { HelpText("Category", true, 10f, 2), HelpText("Text", false, 0f, 3) };
			Set(m_Help, "m_HelpTexts", m_HelpTexts);
		});
		Engine.Tick();
		return player;
	}

	/// <summary>A combat log row with its medal.</summary>
	private DefenseResultInfo Row(string a_Name)
	{
		DefenseResultInfo row = Add<DefenseResultInfo>(a_Name, m_Stats.gameObject);
		Set(row, "m_Medal", Add<MedalItem>("Medal", row.gameObject));
		Set(row, "m_UnitIcons", new[] { Add<UISprite>("Icon0", row.gameObject), Add<UISprite>("Icon1", row.gameObject), Add<UISprite>("Icon2", row.gameObject) });
		Set(row, "m_UnitLevelLabels", new[] { Add<UILabel>("Level0", row.gameObject), Add<UILabel>("Level1", row.gameObject), Add<UILabel>("Level2", row.gameObject) });
		Set(row, "m_DistrictReachedNodes", new[] { new GameObject("District0"), new GameObject("District1") });
		return row;
	}

	/// <summary>A help element whose widget is a label of a_Lines lines at scale 10.</summary>
	private HelpElement HelpText(string a_Name, bool a_IsCategory, float a_Y, int a_Lines)
	{
		HelpElement element = Add<HelpElement>(a_Name, m_Help.gameObject);
		element.m_IsCategory = a_IsCategory;
		UILabel label = Add<UILabel>("Label", element.gameObject);
		element.transform.localPosition = new Vector3(0f, a_Y, 0f);
		label.text = string.Join("\n", new string[a_Lines]);
		label.transform.localScale = new Vector3(10f, 10f, 1f);
		Set(element, "m_Widget", label);
		return element;
	}

	[Fact]
	public void ScreensOpenFromButtonsAndGoBackWithThePlayerBar()
	{
		Player player = BuildMenu();
		Assert.False(m_Manage.IsShown);
		m_Menu.GoToScreen(m_Manage);
		Assert.True(m_Manage.IsShown);
		Assert.True(m_Bar.gameObject.activeSelf);
		Assert.Equal("Commander", Get<UILabel>(m_Bar, "m_ScreenNameLabel").text);
		Assert.Equal(player.Credits.ToString("N0"), m_CreditsLabel.text);
		Assert.Equal(player.Name, Get<UILabel>(m_Bar, "m_PlayerNameLabel").text);

		Click(Get<GameObject>(m_Manage, "m_StatisticsButton"));
		Assert.True(m_Stats.IsShown);
		Assert.False(m_Manage.IsShown);
		Assert.Equal("Statistics", Get<UILabel>(m_Bar, "m_ScreenNameLabel").text);

		// A modal screen opens over the current one; the back key handler and the back button go back.
		GoToScreen button = Add<GoToScreen>("HelpButton");
		button.m_NextScreen = m_Help;
		Click(button.gameObject);
		Assert.True(m_Help.IsShown);
		Assert.True(m_Stats.IsShown);
		Assert.False(m_Bar.gameObject.activeSelf);
		Click(m_Help.BackButton);
		Assert.False(m_Help.IsShown);
		m_Stats.BackPressed();
		Assert.True(m_Manage.IsShown);
		Assert.False(m_Stats.IsShown);
		Assert.True(m_Bar.gameObject.activeSelf);

		// Nothing left to go back to: the bar hides.
		m_Manage.BackPressed();
		Assert.False(m_Bar.gameObject.activeSelf);
	}

	[Fact]
	public void PlayerBarTicksToNewValuesOnRealTime()
	{
		Player player = BuildMenu();
		m_Menu.GoToScreen(m_Manage);
		int credits = player.Credits;

		Time.timeScale = 0f;
		m_Bar.SetValues(player.Name, player.Rank, credits + 300, player.Coins, player.Trophies, 0f, false);
		Engine.Tick();
		Engine.Tick();
		int shown = int.Parse(m_CreditsLabel.text.Replace(",", ""));
		Assert.InRange(shown, credits + 1, credits + 299);
		RunUntil(() => m_CreditsLabel.text == (credits + 300).ToString("N0"), 60);
		Time.timeScale = 1f;

		// Counting down snaps at once when asked to.
		m_Bar.SetValues(player.Name, player.Rank, 5, player.Coins, player.Trophies, 0f, true);
		Assert.Equal("5", m_CreditsLabel.text);

		// The HQ's manual bar holds its values back until it syncs them.
		ManualPlayerInfoBar manual = new ManualPlayerInfoBar(m_Bar);
		bool added = false;
		player.DebugAddCredits(10, () => added = true);
		RunUntil(() => added);
		manual.Update(true);
		Assert.Equal(credits.ToString("N0"), m_CreditsLabel.text);
		manual.SyncCreditsWithPlayerData();
		manual.Update(true);
		Assert.Equal((credits + 10).ToString("N0"), m_CreditsLabel.text);
	}

	[Fact]
	public void StatsScreenShowsRecentRaidsNewestFirstAndTheWinCounts()
	{
		Player player = BuildMenu();
		player.Data.SetStatistics(4, 1, 2, 3, 0, 0, 0, 0);
		DistrictAttackInfo reached = new DistrictAttackInfo(0, true, DistrictAttackInfo.EBuildingState.Protected, DistrictAttackInfo.EBuildingState.Protected, DistrictAttackInfo.ERoute.Upper, false);
		Set(player.Data, "m_RecentRaids", new[]
		{
			new RecentRaidResult("Old", 3, (int)EMedalType.Bronze, 1500, 2, PackedRaidSquad.CreateDummySquad(), new DistrictAttackInfo[0]),
			new RecentRaidResult("New", 9, (int)EMedalType.Gold, 20, 7, PackedRaidSquad.CreateDummySquad(new[] { 2, 1, 0 }, new[] { 3, 2, 1 }, new[] { 4, 5, 6 }), new[] { reached }),
		});
		player.Data.m_GuidesMask |= Player.EGuides.MainTutorial;
		m_Menu.GoToScreen(m_Manage);
		Click(Get<GameObject>(m_Manage, "m_StatisticsButton"));

		// After the tutorial the combat log guide comes up the first time.
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Guide)));
		Assert.Equal("4", m_AttackWins.text);
		Assert.Equal("New", Get<UILabel>(m_Rows[0], "m_NameLabel").text);
		Assert.Equal("7", Get<UILabel>(m_Rows[0], "m_TrophiesLabel").text);
		Assert.Equal("Old", Get<UILabel>(m_Rows[1], "m_NameLabel").text);
		Assert.Equal(1500.ToString("N0"), Get<UILabel>(m_Rows[1], "m_CreditsLabel").text);
		Assert.True(Get<GameObject>(m_Rows[1], "m_ForfeitNode").activeSelf);
		Assert.False(Get<GameObject>(m_Rows[0], "m_ForfeitNode").activeSelf);
		// The raiding squad: class icons by rarity and levels; the districts the raider reached.
		Assert.Equal(GameData.Classes[2].GetRarityIcon(2), Get<UISprite[]>(m_Rows[0], "m_UnitIcons")[0].spriteName);
		Assert.Equal("6", Get<UILabel[]>(m_Rows[0], "m_UnitLevelLabels")[2].text);
		Assert.True(Get<GameObject[]>(m_Rows[0], "m_DistrictReachedNodes")[0].activeSelf);
		Assert.False(Get<GameObject[]>(m_Rows[0], "m_DistrictReachedNodes")[1].activeSelf);
		Assert.False(Get<GameObject[]>(m_Rows[1], "m_DistrictReachedNodes")[0].activeSelf);

		// One raid only: the second row is emptied and its background hidden.
		Set(player.Data, "m_RecentRaids", new[] { player.Data.m_RecentRaids[0] });
		m_Stats.BackPressed();
		m_Menu.GoToScreen(m_Stats);
		Assert.Equal(string.Empty, Get<UILabel>(m_Rows[1], "m_NameLabel").text);
		Assert.False(m_RowBackgrounds[1].activeSelf);
		Assert.True(m_RowBackgrounds[0].activeSelf);
	}

	[Fact]
	public void HelpPagesStackInOrder()
	{
		BuildMenu();
		m_Menu.GoToScreen(m_Help);
		// The category (two lines at scale 10) takes 20 with no gap; the text goes below it.
		Assert.Equal(10f, m_HelpTexts[0].transform.localPosition.y);
		Assert.Equal(-10f, m_HelpTexts[1].transform.localPosition.y);
	}

	[Fact]
	public void LeavingAModalHidesTheScreenUnderItAndGoingBackShowsThatScreen()
	{
		BuildMenu();
		m_Menu.GoToScreen(m_Manage);
		m_Menu.GoToScreen(m_Stats);
		m_Menu.GoToScreen(m_Help);
		Assert.True(m_Stats.IsShown);

		// A non-modal screen from the modal hides the modal and the screen right under it.
		m_Menu.GoToScreen(m_Manage);
		Assert.True(m_Manage.IsShown);
		Assert.False(m_Help.IsShown);
		Assert.False(m_Stats.IsShown);

		// Back to the modal: the screen under it comes back, not the oldest one.
		m_Menu.GoToPreviousScreen();
		Assert.True(m_Help.IsShown);
		Assert.True(m_Stats.IsShown);
		Assert.False(m_Manage.IsShown);
	}

	[Fact]
	public void StatsScreenShowsTheNewestRaidsWhenThereAreMoreThanItsRows()
	{
		Player player = BuildMenu();
		Set(player.Data, "m_RecentRaids", new[]
		{
			new RecentRaidResult("Oldest", 1, (int)EMedalType.Bronze, 10, 1, PackedRaidSquad.CreateDummySquad(), new DistrictAttackInfo[0]),
			new RecentRaidResult("Middle", 2, (int)EMedalType.Bronze, 20, 2, PackedRaidSquad.CreateDummySquad(), new DistrictAttackInfo[0]),
			new RecentRaidResult("Newest", 3, (int)EMedalType.Bronze, 30, 3, PackedRaidSquad.CreateDummySquad(), new DistrictAttackInfo[0]),
		});

		m_Menu.GoToScreen(m_Stats);

		// Two rows, three raids: the two newest, newest first.
		Assert.Equal("Newest", Get<UILabel>(m_Rows[0], "m_NameLabel").text);
		Assert.Equal("Middle", Get<UILabel>(m_Rows[1], "m_NameLabel").text);
	}
}
