using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Helpers of the mission tests (J33-J46): the menu scene that holds the briefing screens and the popups, as the HQ
/// scene holds them (the engine gives the other references blank placeholders), and serialized-field access.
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
			SetField(manager, "m_EnergyPopup", Child<EnergyPopup>(popups, "EnergyPopup"));
			SetField(manager, "m_OkPopup", Child<OkCancelPopup>(popups, "OkPopup"));
			SetField(manager, "m_OkCancelPopup", Child<OkCancelPopup>(popups, "OkCancelPopup"));
			SetField(manager, "m_BuyHCPopup", Child<BuyHCPopup>(popups, "BuyHCPopup"));

			GameObject root = new GameObject("Menu");
			Child<PlayerInfoBar>(root, "PlayerInfoBar");
			MissionScreen mission = Child<MissionScreen>(root, "MissionScreen");
			MissionInfo info = Child<MissionInfo>(mission.gameObject, "MissionInfo");
			SetField(info, "m_MissionUnitIcons", Children<UISprite>(info.gameObject, 3));
			SetField(info, "m_MissionUnitLabels", Children<UILabel>(info.gameObject, 3));
			SetField(info, "m_MedalItem", Child<MedalItem>(info.gameObject, "Medal"));
			ChapterPage chapter = Child<ChapterPage>(mission.gameObject, "ChapterPage");
			MeshRenderer background = Child<MeshRenderer>(chapter.gameObject, "ChapterBG");
			background.sharedMaterial = new Material(Shader.Find("Diffuse"));
			SetField(chapter, "m_ChapterBGGraphic", background.gameObject);
			UILabel cost = StyledLabel(mission.gameObject, "EnergyCost");
			cost.localize.key = "Replace_EnergyCost";
			SetField(mission, "m_EnergyCostLabel", cost);
			Child<OpponentInfo>(mission.gameObject, "OpponentInfo");
			Child<SelectAttackModeScreen>(root, "SelectAttackModeScreen");
			Child<PauseScreen>(root, "PauseScreen");
			GameObject pause = new GameObject("PauseManager");
			pause.AddComponent<InputManager>();
			pause.AddComponent<PauseManager>();
			EventBriefingScreen eventBriefing = Child<EventBriefingScreen>(root, "EventBriefingScreen");
			Child<BossInfo>(eventBriefing.gameObject, "BossInfo");
			SetField(eventBriefing, "m_AssistingAllySlot", Child<AllySlot>(eventBriefing.gameObject, "AllySlot"));
			UILabel eventCost = StyledLabel(eventBriefing.gameObject, "EnergyCost");
			eventCost.localize.key = "Replace_EnergyCost";
			SetField(eventBriefing, "m_EnergyCostLabel", eventCost);
			menu = root.AddComponent<MenuBase>();
		});
		// The text tables, as the start loads them after login.
		System.Collections.IEnumerator preTexts = Localization.instance.LoadPreLocalisation();
		Engine.RunUntil(() => !preTexts.MoveNext(), 100);
		System.Collections.IEnumerator texts = Localization.instance.LoadMainLocalisation();
		Engine.RunUntil(() => !texts.MoveNext(), 100);
		if (!LoadingScreen.DoesInstanceExist())
		{
			LoadingScreen.CreateInstance();
		}
		Application.LoadLevel(c_MenuScene);
		// Start hides the screens and hands them their menu.
		Engine.Tick();
		return menu;
	}

	/// <summary>A child object carrying the component, added inside a scene builder.</summary>
	public static T Child<T>(GameObject a_Parent, string a_Name) where T : Component
	{
		GameObject go = new GameObject(a_Name);
		go.transform.parent = a_Parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>A label with its text style, as the screens' prefabs hold them.</summary>
	public static UILabel StyledLabel(GameObject a_Parent, string a_Name)
	{
		UILabel label = Child<UILabel>(a_Parent, a_Name);
		label.gameObject.AddComponent<LS_GunPlay_Simple>();
		return label;
	}

	/// <summary>A scene array of a_Count child objects with the component.</summary>
	public static T[] Children<T>(GameObject a_Parent, int a_Count) where T : Component
	{
		T[] items = new T[a_Count];
		for (int i = 0; i < a_Count; i++)
		{
			items[i] = Child<T>(a_Parent, typeof(T).Name + i);
		}
		return items;
	}

	/// <summary>Clicks an NGUI button as NGUI does (the OnClick message).</summary>
	public static void Click(GameObject a_Button)
	{
		a_Button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	public static void SetField(object a_Target, string a_Field, object a_Value)
	{
		Field(a_Target.GetType(), a_Field).SetValue(a_Target, a_Value);
	}

	public static T GetField<T>(object a_Target, string a_Field)
	{
		return (T)Field(a_Target.GetType(), a_Field).GetValue(a_Target);
	}

	/// <summary>Campaign mission a_MissionID with the player's squad, held by MissionLoader as while its scene runs
	/// (set without Load, which would load the route scene).</summary>
	public static CampaignPlayableMission HoldMission(Player a_Player, int a_MissionID)
	{
		GameData.MissionDefinition definition;
		Assert.True(GameData.FindMissionForID(a_MissionID, out definition));
		CampaignPlayableMission mission = new CampaignPlayableMission(definition, SquadOf(a_Player), null);
		typeof(MissionLoader).GetField("m_CurrentMission", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, mission);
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
		GetField<PlayerUpdateCache>(a_Player, "m_PlayerUpdateCache").UpdateEnergy(a_Energy * GameData.GameValues.SecondsPerEnergy);
	}

	private static FieldInfo Field(System.Type a_Type, string a_Field)
	{
		for (System.Type t = a_Type; t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(a_Field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				return f;
			}
		}
		throw new System.MissingFieldException(a_Type.Name, a_Field);
	}
}
