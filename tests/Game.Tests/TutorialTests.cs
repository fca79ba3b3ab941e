using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial missions (TutorialMissionStarter 1 and 2 through MissionLoader to their scenes, 0 in its route
/// scene with the first step of the shipped CoreGameTutorial, the stages saved to TutorialV1), the HQ opened
/// with the tutorial pending (it starts the shipped MenusTutorial; finishing the tutorial:
/// TutorialUtils.CompleteTutorial with LoginPopup name entry,
/// Rename and CompleteTutorial on the offline server) and one-step guides (the guide queue, the
/// "Tutorial/Guides/name" prefab, TutorialGlowButton).
/// </summary>
public class TutorialTests : UiTestBase
{
	public TutorialTests()
	{
		SetStatic(typeof(TutorialUtils), "m_GuidesEnabled", -1);
		SetStatic(typeof(TutorialUtils), "m_CachedTutorialPlayerData", null);
		TutorialUtils.ClearGuideQueue();
	}

	public override void Dispose()
	{
		SetStatic(typeof(TutorialUtils), "m_GuidesEnabled", -1);
		TutorialUtils.ClearGuideQueue();
		base.Dispose();
	}

	private string SavePath(string a_Name)
	{
		return Path.Combine(m_DataPath, a_Name + ".xml");
	}

	[Fact]
	public void TutorialMissionsLoadTheFirstCampaignMissionTheScriptedRaidAndTheCoreTutorial()
	{
		Player player = LogInOffline();
		LoadTexts();
		LoadingScreen.CreateInstance();

		TutorialMissionStarter.StartTutorialMission(1);
		GameData.MissionDefinition first = GameData.MissionDescriptions.Find(a_Mission => a_Mission.MissionType == GameData.EMissionType.CAMPAIGN);
		Assert.Equal(first.MissionID, MissionLoader.CurrentMission.MissionID);
		Assert.Same(player.Data.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(0)], MissionLoader.CurrentMission.SquadUnits[0]);
		string scene;
		Assert.True(GameData.GetSceneNameForRouteID(first.RouteID, out scene));
		RunUntil(() => Application.loadedLevelName == scene, 3000);

		TutorialMissionStarter.StartTutorialMission(2);
		PVPPlayableMission raid = Assert.IsType<PVPPlayableMission>(MissionLoader.CurrentMission);
		PlayerData scripted = TutorialUtils.GetTutorialPVPOpponentPlayerData();
		Assert.Same(scripted, raid.OpponentPlayerData);
		Assert.Equal(Localization.Localize(scripted.m_Name), raid.OpponentUserName);
		Assert.Equal(scripted.m_Rank, raid.OpponentRank);
		RunUntil(() => Application.loadedLevelName == LoadLevelUtil.PlayerBaseSceneName, 3000);

		// Mission 0 in its route scene: the shipped CoreGameTutorial starts its first step (Intro) over the paused play;
		// the step halves the standoff enemy's health. Closing its popup resumes play.
		AttackScenes.Register(scene);
		// StartupScreen loads the story screens for a player before the core-game stage.
		LoadingScreen.Get().LoadTutorialScreens();
		TutorialMissionStarter.StartTutorialMission(0);
		RunUntil(() => Mission.CurrentMission != null && Mission.CurrentMission.Squad != null && !LoadLevelUtil.CurrentlyLoading, 300);
		Transform tutorial = ((CoreGameTutorial)UnityEngine.Object.FindObjectOfType(typeof(CoreGameTutorial))).transform;
		Assert.True(tutorial.Find("Intro/Popup").gameObject.activeInHierarchy);
		Assert.True(tutorial.Find("Blocker").gameObject.activeSelf);
		Assert.True(PauseManager.IsPaused());
		Unit standoff = Assert.Single(Mission.CurrentMission.Squad.StandoffEnemies);
		Assert.Equal(Mathf.CeilToInt(standoff.AvailableUnit.Health * GameData.GameValues.StandoffHPMultiplier) / 2, standoff.UnitShielding.MaxHealth);
		Engine.Tick();
		Click(tutorial.Find("Intro/Popup/Next").gameObject);
		Assert.False(PauseManager.IsPaused());

		// Mission 1 with the core-game stage done: the tutorial skips that stage's steps and waits, with play running,
		// in its step without an object (PreRPSWait) for the standoff.
		player.CompleteTutorialStage(Player.ETutorialStages.CoreGame);
		TutorialMissionStarter.StartTutorialMission(1);
		RunUntil(() => Mission.CurrentMission != null && Mission.CurrentMission.Squad != null && !LoadLevelUtil.CurrentlyLoading, 300);
		Engine.Tick();
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(CoreGameTutorial)));
		Assert.False(PauseManager.IsPaused());

		// The stage the tutorial completes at the raid's score screen goes to the tutorial save.
		player.CompleteTutorialStage(Player.ETutorialStages.PvPMission);
		Assert.True(player.IsTutorialStageCompleted(Player.ETutorialStages.PvPMission));
		Assert.True(File.Exists(SavePath("TutorialV1")));
	}

	[Fact]
	public void FinishingTheTutorialKeepsTheNamePopupUntilANameIsAccepted()
	{
		Player player = LogInOffline();
		LoadTexts();
		PopupManager popups = null;
		LoginPopup login = null;
		UIButton ok = null;
		BuildScene(() =>
		{
			popups = Add<PopupManager>("PopupManager");
			login = Add<LoginPopup>("LoginPopup", popups.gameObject);
			ok = Add<UIButton>("Ok", login.gameObject);
			Set(login, "m_OkButton", ok.gameObject);
			login.gameObject.SetActive(false);
			Set(popups, "m_LoginPopup", login);
		});
		player.CompleteTutorialStage(Player.ETutorialStages.PvPMission);
		Assert.True(File.Exists(SavePath("TutorialV1")));

		// The HQ tutorial hands over its base: district 1 with the roadblock, generator and silo it built.
		PlayerData hq = new PlayerData(player.Data);
		hq.m_Districts.Add(TutorialUtils.GetTutorialPVPOpponentPlayerData().m_Districts[1]);
		bool finished = false;
		TutorialUtils.CompleteTutorial(hq, a_Challenges => finished = true);
		RunUntil(() => login.IsActive());
		Assert.False(popups.WaitingScreen.activeSelf);

		UIInput input = Get<UIInput>(login, "m_NameInput");
		input.text = "ab";
		Click(ok.gameObject);
		Assert.True(login.IsActive());
		Assert.False(ok.isEnabled);
		Assert.False(player.IsTutorialCompleted());
		// Typing goes through the validator: a space is refused, a letter makes the name valid.
		Assert.Equal('\0', input.validator("ab", ' '));
		Assert.Equal('c', input.validator("ab", 'c'));
		Assert.True(ok.isEnabled);

		input.text = "NewCommander";
		Click(ok.gameObject);
		RunUntil(() => finished);
		Assert.False(login.IsActive());
		Assert.False(popups.WaitingScreen.activeSelf);
		Assert.Equal("NewCommander", player.Name);
		Assert.True(player.IsTutorialCompleted());
		Assert.True(player.IsTutorialStageCompleted(Player.ETutorialStages.All));
		Assert.False(File.Exists(SavePath("TutorialV1")));
		Assert.Contains("NewCommander", File.ReadAllText(SavePath("Player")));
	}

	[Fact]
	public void HqTutorialSetsFusionCreditsAndTheScriptedOpponentAndStartsWhenTheHQOpens()
	{
		Player player = LogInOffline();
		LoadTexts();
		player.TutorialSetFusionCredits();
		Assert.Equal(TutorialUtils.MinimumFusionCredits, player.Credits);

		MissionScreen screen = null;
		BuildScene(() => screen = Add<MissionScreen>("MissionScreen"));
		screen.TutorialSetOpponent();
		Opponent opponent = Get<Opponent>(screen, "m_SelectedOpponent");
		PlayerData scripted = TutorialUtils.GetTutorialPVPOpponentPlayerData();
		Assert.Equal(Localization.Localize(scripted.m_Name), opponent.UserName);
		Assert.Equal(scripted.m_Trophies, opponent.Trophies);
		for (int i = 0; i < BaseEditorFunctions.NumSquadSlots; i++)
		{
			AvailableUnit unit = scripted.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(i)];
			Assert.Equal(unit.m_UnitDefinition.m_Class.m_ClassIndex, opponent.Squad.GetUnitClass(i));
			Assert.Equal(unit.Rarity, opponent.Squad.GetUnitRarity(i));
			Assert.Equal(unit.Level, opponent.Squad.GetUnitLevel(i));
		}
		// The loot counts the stealable credits and, on top, the base's structures and units.
		Assert.True(opponent.AvailableCredits > MathFunctions.GetPercent(scripted.m_Credits, GameData.GameValues.PVPHQStealPercentage));

		// The HQ as the HQ tests open it, on a save past the core-game mission: BaseEditor.Start runs the shipped MenusTutorial,
		// which turns pinch zoom off and shows the first popup of its first step (GoToFuse) over the blocker.
		using (HQOpenTests hq = new HQOpenTests())
		{
			hq.OpenHQ(string.Empty, "None", "TutorialStart CoreGame");
			Transform tutorial = ((MenusTutorial)UnityEngine.Object.FindObjectOfType(typeof(MenusTutorial))).transform;
			Assert.True(tutorial.Find("GoToFuse/Popup0").gameObject.activeInHierarchy);
			Assert.True(tutorial.Find("Blocker").gameObject.activeSelf);
			BaseEditor editor = (BaseEditor)UnityEngine.Object.FindObjectOfType(typeof(BaseEditor));
			Assert.False(editor.GetComponent<InputManager>().EnablePinch);
			// Its highlight selects the captain and the step's second popup follows.
			Engine.Tick();
			tutorial.Find("GoToFuse/Popup0/Highlight").SendMessage("OnPress", true);
			Assert.True(tutorial.Find("GoToFuse/Popup1").gameObject.activeInHierarchy);
			Assert.IsType<StructureUnitSlot>(editor.TutorialSelectedStructure());
		}
	}

	[Fact]
	public void GuidesRunOneAtATimeAndAreMarkedComplete()
	{
		Player player = LogInOffline();
		// The tutorial is done, as Player.CompleteTutorial leaves it.
		player.Data.m_GuidesMask |= Player.EGuides.MainTutorial;
		Assert.True(TutorialUtils.AreGuidesEnabled());
		Assert.False(player.IsGuideCompleted(Player.EGuides.CombatLog));
		TutorialGlowButton glow = null;
		BuildScene(() =>
		{
			glow = Add<TutorialGlowButton>("StatsButton");
			Set(glow, "m_GuidesToGlowFor", new[] { Player.EGuides.CombatLog });
		});
		Engine.Tick();
		Assert.True(Get<GameObject>(glow, "m_GlowObject").activeSelf);

		TutorialUtils.TriggerGuide(Player.EGuides.CombatLog);
		TutorialUtils.TriggerGuide(Player.EGuides.CombatLog);
		Guide[] guides = (Guide[])UnityEngine.Object.FindObjectsOfType(typeof(Guide));
		Assert.Equal(2, guides.Length);
		TutorialPopup first = Popup(guides[0]);
		TutorialPopup second = Popup(guides[1]);
		Assert.True(first.IsActive());
		Assert.True(guides[0].transform.Find("Blocker").gameObject.activeSelf);
		Assert.False(second.IsActive());
		Engine.Tick();

		Click(first.transform.Find("Next").gameObject);
		Assert.True(player.IsGuideCompleted(Player.EGuides.CombatLog));
		Assert.True(second.IsActive());
		Engine.Tick();
		Assert.True(guides[0] == null);
		Assert.False(glow.gameObject.activeSelf);
		Assert.Contains("<CompletedGuides>MainTutorial CombatLog</CompletedGuides>", File.ReadAllText(SavePath("Player")));

		Click(second.transform.Find("Next").gameObject);
		Engine.Tick();
		Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(Guide)));

		// Every guide the game triggers ships as a prefab; those shown in a mission pause it until they close, and
		// the supply crate's points at the campaign's reward, not the raid's.
		MissionScenes.HoldMission(player, 1);
		// (The pause is static: an earlier test's level load may have left it on.)
		SetStatic(typeof(PauseManager), "m_Paused", false);
		foreach (Player.EGuides shipped in Enum.GetValues(typeof(Player.EGuides)))
		{
			// (Nothing triggers the rank-up guide.)
			if (shipped == Player.EGuides.None || shipped == Player.EGuides.MainTutorial || shipped == Player.EGuides.RankUp || shipped == Player.EGuides.All)
			{
				continue;
			}
			TutorialUtils.TriggerGuide(shipped);
			Guide guide = (Guide)UnityEngine.Object.FindObjectOfType(typeof(Guide));
			bool inMission = shipped == Player.EGuides.BossBattle || shipped == Player.EGuides.Shields || shipped == Player.EGuides.SupplyCrate;
			Assert.Equal(inMission ? 0f : 1f, Time.timeScale);
			if (shipped == Player.EGuides.SupplyCrate)
			{
				Assert.False(Get<GameObject>(guide, "m_PvPArrow").activeSelf);
				Assert.True(Get<GameObject>(guide, "m_CampaignArrow").activeSelf);
			}
			Engine.Tick();
			Click(Popup(guide).transform.Find("Next").gameObject);
			Assert.True(player.IsGuideCompleted(shipped));
			Assert.Equal(1f, Time.timeScale);
			Engine.Tick();
			Assert.True(guide == null);
		}

		// Guides switched off in the options: none are offered.
		TutorialUtils.EnableGuides(false);
		Assert.False(TutorialUtils.AreGuidesEnabled());
	}

	private static TutorialPopup Popup(Guide a_Guide)
	{
		return a_Guide.GetComponentsInChildren<TutorialPopup>(true)[0];
	}

	/// <summary>A tutorial whose first step is repeated once (its prompt timed out) and then succeeds.</summary>
	private sealed class RepeatOnceTutorial : TutorialManager
	{
		public int Repeats;
		public int Successes;
		protected override bool EvaluateStepSuccess()
		{
			return Repeats > 0;
		}
		protected override bool EvaluateStepRepeat()
		{
			return Repeats == 0;
		}
		protected override void OnStepRepeat()
		{
			Repeats++;
		}
		protected override void OnStepSuccess()
		{
			Successes++;
		}
		// Caps a runaway repeat, which would otherwise re-enter the step without end.
		protected override void StartStep()
		{
			if (Repeats < 5)
			{
				base.StartStep();
			}
		}
		protected override void OnHighlightClicked(GameObject a_3DGO, GameObject a_2DGO)
		{
		}
	}

	[Fact]
	public void AStepRepeatedOnceGoesOnWhenItThenSucceeds()
	{
		RepeatOnceTutorial tutorial = null;
		BuildScene(() =>
		{
			tutorial = Add<RepeatOnceTutorial>("Tutorial");
			// Two steps; the scene gives each a blank step object with no popups.
			Set(tutorial, "m_TutorialSteps", new[] { new TutorialManager.TutorialStep(), new TutorialManager.TutorialStep() });
		});
		tutorial.StartTutorial();
		Engine.RunUntil(() => tutorial == null || tutorial.Repeats > 1, 30);
		Assert.Equal(1, tutorial.Repeats);
		Assert.Equal(1, tutorial.Successes);
		// The second step ran and, being the last, ended the tutorial.
		Assert.True(tutorial == null);
	}
}
