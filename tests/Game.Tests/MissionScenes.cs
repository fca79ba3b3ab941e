using UnityEngine;
using Xunit;
using static GameTestBase;

/// <summary>
/// Helpers of the mission tests: the menu scene that holds the briefing screens and the popups, as the HQ
/// scene holds them (the engine gives the other references blank placeholders), the mission held and the squad.
/// </summary>
internal static class MissionScenes
{
	public const string c_MenuScene = "test_menu";

	/// <summary>
	/// Loads a scene with a PopupManager (its energy popup and OK popups built as scene objects), the loading screen,
	/// and a MenuBase whose screens are the attack-mode choice, the mission briefing (with its mission, chapter and
	/// opponent panels) the boss-event briefing and the pause screen (with the
	/// PauseManager and its InputManager). Returns the menu.
	/// </summary>
	public static MenuBase LoadMenu()
	{
		MenuBase menu = null;
		Engine.RegisterScene(c_MenuScene, delegate()
		{
			GameObject popups = new GameObject("Popups");
			PopupManager manager = popups.AddComponent<PopupManager>();
			Set(manager, "m_EnergyPopup", Add<EnergyPopup>("EnergyPopup", popups));
			Set(manager, "m_OkPopup", Add<OkCancelPopup>("OkPopup", popups));
			Set(manager, "m_OkCancelPopup", Add<OkCancelPopup>("OkCancelPopup", popups));
			Set(manager, "m_BuyHCPopup", Add<BuyHCPopup>("BuyHCPopup", popups));

			GameObject root = new GameObject("Menu");
			Add<PlayerInfoBar>("PlayerInfoBar", root);
			MissionScreen mission = Add<MissionScreen>("MissionScreen", root);
			MissionInfo info = Add<MissionInfo>("MissionInfo", mission.gameObject);
			Set(info, "m_MissionUnitIcons", Children<UISprite>(info.gameObject, 3));
			Set(info, "m_MissionUnitLabels", Children<UILabel>(info.gameObject, 3));
			Set(info, "m_MedalItem", Add<MedalItem>("Medal", info.gameObject));
			ChapterPage chapter = Add<ChapterPage>("ChapterPage", mission.gameObject);
			MeshRenderer background = Add<MeshRenderer>("ChapterBG", chapter.gameObject);
			background.sharedMaterial = new Material(Shader.Find("Diffuse"));
			Set(chapter, "m_ChapterBGGraphic", background.gameObject);
			UILabel cost = StyledLabel(mission.gameObject, "EnergyCost");
			cost.localize.key = "Replace_EnergyCost";
			Set(mission, "m_EnergyCostLabel", cost);
			Add<OpponentInfo>("OpponentInfo", mission.gameObject);
			Add<SelectAttackModeScreen>("SelectAttackModeScreen", root);
			Add<PauseScreen>("PauseScreen", root);
			GameObject pause = new GameObject("PauseManager");
			pause.AddComponent<InputManager>();
			pause.AddComponent<PauseManager>();
			EventBriefingScreen eventBriefing = Add<EventBriefingScreen>("EventBriefingScreen", root);
			Add<BossInfo>("BossInfo", eventBriefing.gameObject);
			Set(eventBriefing, "m_AssistingAllySlot", Add<AllySlot>("AllySlot", eventBriefing.gameObject));
			UILabel eventCost = StyledLabel(eventBriefing.gameObject, "EnergyCost");
			eventCost.localize.key = "Replace_EnergyCost";
			Set(eventBriefing, "m_EnergyCostLabel", eventCost);
			menu = root.AddComponent<MenuBase>();
		});
		// The text tables, as the start loads them after login.
		LoadTexts();
		if (!LoadingScreen.DoesInstanceExist())
		{
			LoadingScreen.CreateInstance();
		}
		Application.LoadLevel(c_MenuScene);
		// Start hides the screens and hands them their menu.
		Engine.Tick();
		return menu;
	}

	/// <summary>A label with its text style, as the screens' prefabs hold them.</summary>
	public static UILabel StyledLabel(GameObject a_Parent, string a_Name)
	{
		UILabel label = Add<UILabel>(a_Name, a_Parent);
		label.gameObject.AddComponent<LS_GunPlay_Simple>();
		return label;
	}

	/// <summary>A scene array of a_Count child objects with the component.</summary>
	public static T[] Children<T>(GameObject a_Parent, int a_Count) where T : Component
	{
		T[] items = new T[a_Count];
		for (int i = 0; i < a_Count; i++)
		{
			items[i] = Add<T>(typeof(T).Name + i, a_Parent);
		}
		return items;
	}

	/// <summary>Campaign mission a_MissionID with the player's squad, held by MissionLoader as while its scene runs
	/// (set without Load, which would load the route scene).</summary>
	public static CampaignPlayableMission HoldMission(Player a_Player, int a_MissionID)
	{
		GameData.MissionDefinition definition;
		Assert.True(GameData.FindMissionForID(a_MissionID, out definition));
		CampaignPlayableMission mission = new CampaignPlayableMission(definition, SquadOf(a_Player), null);
		SetStatic(typeof(MissionLoader), "m_CurrentMission", mission);
		return mission;
	}

	/// <summary>The player's squad, as the briefing screens pick it from the unit slots.</summary>
	public static AvailableUnit[] SquadOf(Player a_Player)
	{
		AvailableUnit[] squad = new AvailableUnit[BaseEditorFunctions.NumSquadSlots];
		for (int i = 0; i < squad.Length; i++)
		{
			squad[i] = a_Player.Data.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(i)];
		}
		return squad;
	}

	/// <summary>The player's fuel, set as the server's answers set it (energy seconds).</summary>
	public static void SetEnergy(Player a_Player, int a_Energy)
	{
		Get<PlayerUpdateCache>(a_Player, "m_PlayerUpdateCache").UpdateEnergy(a_Energy * GameData.GameValues.SecondsPerEnergy);
	}
}
