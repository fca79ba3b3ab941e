using UnityEngine;
using Xunit;
using static GameTestBase;

/// <summary>
/// Helpers of the attack tests: the route scene with its scene-placed Mission (the route
/// description and spline names it would hold from scene serialisation) and the attack_gameplay scene (Squad
/// with its three route slots, standoff slots, enemy slots or the boss slot with minion spawners,
/// AttackGameManager with the PickupManager, the in-mission menu with the HUD's ability buttons, the main
/// camera); the engine gives every other reference a blank placeholder.
/// </summary>
internal static class AttackScenes
{
	public const string c_GameplayScene = "attack_gameplay";

	/// <summary>Registers a_RouteScene (the Mission with a route description naming Splines/Route01*) and
	/// attack_gameplay. With a_Boss the gameplay scene has a boss slot and a_Boss minion spawners instead of
	/// enemy slots; otherwise slots 0 and 1 are on the route and slot 2 is in the standoff.</summary>
	public static void Register(string a_RouteScene, int a_Boss = -1)
	{
		Engine.RegisterScene(a_RouteScene, delegate()
		{
			MissionList.RouteDescription route = new MissionList.RouteDescription();
			route.routeName = a_RouteScene;
			route.CameraSplineNames = new[] { "Splines/Route01Camera" };
			route.SquadSplineNames = new[] { a_Boss >= 0 ? string.Empty : "Splines/Route01Squad" };
			route.staticScenes = new System.Collections.Generic.List<string>();
			route.dynamicScenes = new System.Collections.Generic.List<string>();
			route.lightmapPaths = new System.Collections.Generic.List<string>();
			route.m_CameraStandoffNormalizedStart = 0.8f;
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			Mission mission = new GameObject("Mission").AddComponent<Mission>();
			Set(mission, "m_RouteDescription", route);
			// The splines that a raid's scene (base_attack) holds: a PvP mission plays them instead of the route's.
			Set(mission, "m_CameraSpline", ((GameObject)Object.Instantiate(Resources.Load("Splines/Route01Camera"))).GetComponent<SplinePlayer>());
			Set(mission, "m_SquadSpline", ((GameObject)Object.Instantiate(Resources.Load("Splines/Route01Squad"))).GetComponent<SplinePlayer>());
		});
		Engine.RegisterScene(c_GameplayScene, delegate() { BuildGameplay(a_Boss); });
	}

	private static void BuildGameplay(int a_Boss)
	{
		InGameMenu menu = BuildMenu();
		GameObject squadObject = new GameObject("Squad");
		for (int i = 0; i < 3; i++)
		{
			new GameObject("SquadSlot" + i).transform.parent = squadObject.transform;
		}
		Squad squad = squadObject.AddComponent<Squad>();
		Set(squad, "m_InGameMenu", menu);
		Set(squad, "m_InputManager", new GameObject("InputManager").AddComponent<InputManager>());
		// Scene references outside the squad, whose children are only its route slots.
		Set(squad, "m_CameraShaker", new GameObject("CameraShaker").AddComponent<CameraShaker>());
		Set(squad, "m_ReticulePrefab", new GameObject("Reticule").AddComponent<VGPoolableObject>());
		Set(squad, "m_BossReticulePrefab", new GameObject("BossReticule").AddComponent<VGPoolableObject>());

		GameObject standoff = new GameObject("standoff");
		for (int i = 1; i <= 3; i++)
		{
			SquadStandoffSlot slot = Add<SquadStandoffSlot>("SquadStandoff" + i, standoff);
			Set(slot, "m_StandoffSlotID", i);
			slot.transform.position = new Vector3(i * 5f, 0f, 100f);
		}
		if (a_Boss < 0)
		{
			GameObject enemies = new GameObject("enemies");
			Add<UnitSlot>("Slot0", enemies).SlotID = 0;
			Add<UnitSlot>("Slot1", enemies).SlotID = 1;
			Add<EnemyStandoffSlot>("Slot2", standoff).SlotID = 2;
		}
		else
		{
			Add<BossSlot>("BossSlot", standoff);
			for (int i = 1; i <= a_Boss; i++)
			{
				MinionSpawner spawner = Add<MinionSpawner>("Spawner" + i, standoff);
				Set(spawner, "m_SpawnerID", i);
				MinionSpline spline = Add<MinionSpline>("Spline", spawner.gameObject);
				Set(spline, "m_SplineAnimations", new[] { Sequence("MinionRoute", 20f) });
				Set(spawner, "m_MinionSplines", new[] { spline });
			}
		}
		new GameObject("AttackGameManager").AddComponent<PickupManager>();
	}

	/// <summary>The in-mission menu: the HUD (end texts, one ability button per squad unit), pause and score screens.</summary>
	private static InGameMenu BuildMenu()
	{
		GameObject root = new GameObject("InGameMenu");
		PlayerInfoBar bar = Add<PlayerInfoBar>("PlayerInfoBar", root);
		Set(bar, "m_ScaleAnims", new[] { "ScaleUp", "ScaleDown" });
		Set(bar, "m_AnimatedRankBar", Add<FilledSpriteAnimator>("RankBar", bar.gameObject));
		bar.gameObject.AddComponent<Animation>();
		foreach (string field in new[] { "m_CreditsIcon", "m_CoinsIcon", "m_TrophiesIcon" })
		{
			UISprite barIcon = Add<UISprite>(field, bar.gameObject);
			barIcon.gameObject.AddComponent<UITweenTargetColor>();
			Set(bar, field, barIcon);
		}
		HudScreen hud = Add<HudScreen>("HudScreen", root);
		ScreenTextHandler texts = Add<ScreenTextHandler>("ScreenTexts", hud.gameObject);
		Set(hud, "m_ScreenTextHandler", texts);
		AbilityButton[] buttons = new AbilityButton[3];
		for (int i = 0; i < buttons.Length; i++)
		{
			GameObject button = new GameObject("AbilityButton" + i);
			button.transform.parent = hud.transform;
			buttons[i] = button.AddComponent<AbilityButton>();
			Set(buttons[i], "m_Icon", Add<UISprite>("Icon", button).gameObject);
			Set(buttons[i], "m_Highlight", Add<UISprite>("Highlight", button).gameObject);
			Set(buttons[i], "m_Border", Add<UIFilledSprite>("Border", button).gameObject);
			Set(buttons[i], "m_Marker", Add<UISprite>("Marker", button).gameObject);
			Set(buttons[i], "m_Overlay", Add<UIFilledSprite>("Overlay", button).gameObject);
		}
		Set(hud, "m_AbilityButtons", buttons);
		Add<PauseScreen>("PauseScreen", root);
		Add<ScoreScreen>("ScoreScreen", root);
		CreditsCounter credits = Add<CreditsCounter>("CreditsCounter", hud.gameObject);
		Set(credits, "m_ScaleAnims", new[] { "ScaleUp", "ScaleDown" });
		UISprite icon = Add<UISprite>("Icon", credits.gameObject);
		icon.gameObject.AddComponent<Animation>();
		icon.gameObject.AddComponent<UITweenTargetColor>();
		Set(credits, "m_Icon", icon);
		InGameMenu menu = root.AddComponent<InGameMenu>();
		Set(menu, "m_EnergyPopup", Add<EnergyPopup>("EnergyPopup", root));
		GameObject popups = new GameObject("Popups");
		PopupManager manager = popups.AddComponent<PopupManager>();
		Set(manager, "m_OkPopup", Add<OkCancelPopup>("OkPopup", popups));
		Set(manager, "m_OkCancelPopup", Add<OkCancelPopup>("OkCancelPopup", popups));
		return menu;
	}

	/// <summary>A spline clip of a_Length seconds.</summary>
	public static SplinePlayer.SplineAnimationSequence Sequence(string a_Name, float a_Length)
	{
		SplinePlayer.SplineAnimationSequence sequence = new SplinePlayer.SplineAnimationSequence();
		sequence.m_AnimationClip = Clip(a_Name, a_Length);
		return sequence;
	}

	/// <summary>Loads a_Mission as the briefing's Play does (MissionLoader.LoadMission) and runs until the
	/// mission scene has finished loading (the loading screen gone); returns the scene's Squad.</summary>
	public static Squad Load(PlayableMission a_Mission)
	{
		if (!LoadingScreen.DoesInstanceExist())
		{
			LoadingScreen.CreateInstance();
		}
		MissionLoader.LoadMission(a_Mission);
		Assert.True(Engine.RunUntil(() => Mission.CurrentMission != null && Mission.CurrentMission.Squad != null && !LoadLevelUtil.CurrentlyLoading, 300), "the mission did not load");
		return Mission.CurrentMission.Squad;
	}
}
