using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the HQ tests: the offline login on a saved player who has finished the tutorial and owns
/// district 0 (tests/Game.Tests/Data/Player.HQ.xml: every tutorial stage and the main tutorial guide done),
/// helpers for the base edits the HQ makes on its copy, and the HQ opened from StartupScene with its two scenes built
/// as they hold PlayerBase, BaseEditor, its menu, HUD panels and popups.
/// </summary>
public abstract class HQTestBase : GameTestBase
{
	protected BaseEditor m_Editor;
	protected BaseEditorMenu m_Menu;
	protected BaseEditorHudScreen m_HUD;
	protected PopupManager m_Popups;
	/// <summary>A challenge that the server reported completed while the player was away (medals from defences).</summary>
	protected ChallengeProgress m_Medals;
	/// <summary>Where the base overview's camera stands (the scene's stored pose).</summary>
	protected static readonly Vector3 s_BaseOverview = new Vector3(-40, 90, -60);
	private static readonly Quaternion s_LookingDown = Quaternion.Euler(50, 0, 0);
	/// <summary>Gold paid in the store whose crediting the game has not finished (the HQ picks it up).</summary>
	protected bool m_PaidGoldBeforeStart;

	/// <summary>The save file the offline server writes.</summary>
	protected string SaveFile
	{
		get { return Path.Combine(m_DataPath, "Player.xml"); }
	}

	/// <summary>Logs in offline as a player past the tutorial with district 0 built.</summary>
	protected Player LogInWithBase()
	{
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Player.HQ.xml"), SaveFile);
		return LogInOffline();
	}

	/// <summary>The level-1 definition of a structure type.</summary>
	protected static GameData.StructureDefinition Definition(GameData.EStructureType a_Type, int a_Level = 1)
	{
		GameData.StructureDefinition definition;
		Assert.True(GameData.FindValidStructureDefinition(a_Type, a_Level, out definition));
		return definition;
	}

	/// <summary>Player.RequiredUpdateBase as the HQ sends it after a build, upgrade or clear; returns the rank-up data.</summary>
	protected static RankUpData RequiredUpdate(PlayerData a_Copy, out DateTime? a_GenerationStart)
	{
		RankUpData rankUp = null;
		DateTime? start = null;
		Assert.True(Player.Get().RequiredUpdateBase(a_Copy, a_Copy.GetUnprocessedSteelCollections(), true, (a_RankUp, a_Start, a_Challenges) =>
		{
			rankUp = a_RankUp;
			start = a_Start;
		}));
		RunUntil(() => rankUp != null);
		a_GenerationStart = start;
		return rankUp;
	}

	/// <summary>Gives the player district 1 as the HQ's unlock does (rank 2 reached, generator and roadblock placed).</summary>
	protected static void UnlockDistrictOne(Player a_Player)
	{
		a_Player.Data.SetRank(2, 0);
		District district = DistrictOne();
		DistrictData unlocked = PlayerFunctions.CreateUnlockedDistrictData<Structure>(1, a_Player.Data.GetDestructiblePresetID(1), district.Grid, district.GridFilled);
		bool done = false;
		a_Player.UnlockDistrict(new PlayerData(a_Player.Data), null, unlocked, (a_RankUp, a_Challenges) => done = true);
		RunUntil(() => done);
		UnityEngine.Object.Destroy(district.gameObject);
	}

	/// <summary>District 1 on its own object, its grid read from the shipped CSV (District.Init).</summary>
	protected static District DistrictOne()
	{
		District district = new GameObject("District1").AddComponent<District>();
		Set(district, "m_GridCsv", Resources.Load("Districts/District1"));
		district.Init(1);
		return district;
	}

	/// <summary>The playerbase01 scene's PlayerBase with its five Districts (grid CSVs, a_DistrictStep apart on X)
	/// and HQ level prefabs; built inside a scene builder.</summary>
	protected static PlayerBase NewPlayerBase(float a_DistrictStep)
	{
		GameObject root = new GameObject("PlayerBase");
		PlayerBase playerBase = root.AddComponent<PlayerBase>();
		District[] districts = new District[5];
		GameObject[] hqPrefabs = new GameObject[5];
		for (int i = 0; i < districts.Length; i++)
		{
			GameObject go = new GameObject("District" + i);
			go.transform.parent = root.transform;
			go.transform.position = new Vector3(a_DistrictStep * i, 0, 0);
			districts[i] = go.AddComponent<District>();
			Set(districts[i], "m_GridCsv", Resources.Load("Districts/District" + i));
			hqPrefabs[i] = new GameObject("HQ" + i);
			hqPrefabs[i].SetActive(false);
			hqPrefabs[i].transform.parent = root.transform;
		}
		Set(playerBase, "m_Districts", districts);
		Set(playerBase, "m_HeadQuarterLevelPrefabs", hqPrefabs);
		return playerBase;
	}

	/// <summary>Starts the game from StartupScene on the saved player; its LoadHQ loads playerbase01 then base_editor
	/// (built here); runs frames until BaseEditor.Start has loaded the base. The tutorial tests open it with the tutorial pending.</summary>
	internal PlayerBase OpenHQ(string a_SaveExtras, string a_Guides = "MainTutorial", string a_Stages = "All")
	{
		BaseEditor.ResetState();
		// The saved player (the test's own save if it wrote one; named, as the tutorial leaves it) with the test's extra fields.
		string save = File.ReadAllText(File.Exists(SaveFile) ? SaveFile : Path.Combine(AppContext.BaseDirectory, "Data", "Player.HQ.xml"));
		save = save.Replace("<Rank>", "<Name>Commander</Name>" + a_SaveExtras + "<Rank>");
		save = save.Replace(">All</CompletedTutorialStages>", ">" + a_Stages + "</CompletedTutorialStages>");
		File.WriteAllText(SaveFile, save.Replace("<CompletedGuides>MainTutorial<", "<CompletedGuides>" + a_Guides + "<"));
		StartupSceneHost.Register(null);
		PlayerBase playerBase = null;
		Engine.RegisterScene(LoadLevelUtil.PlayerBaseSceneName, () => playerBase = BuildPlayerBase());
		Engine.RegisterScene(LoadLevelUtil.BaseEditorSceneName, BuildBaseEditor);
		PlayerBase.EUsage? loaded = null;
		Action<PlayerBase.EUsage> onLoaded = a_Usage => loaded = a_Usage;
		PlayerBase.OnPlayerBaseLoaded += onLoaded;
		Application.LoadLevel(LoadLevelUtil.StartupSceneName);
		RunUntil(() => loaded.HasValue, 3000);
		PlayerBase.OnPlayerBaseLoaded -= onLoaded;
		Assert.Equal(PlayerBase.EUsage.EditorMode, loaded.Value);
		Engine.Tick();
		return playerBase;
	}

	private static PlayerBase BuildPlayerBase()
	{
		PlayerBase playerBase = NewPlayerBase(-80);
		// The camera's bounds: around the row of districts, which runs towards -X from the HQ.
		Set(playerBase, "m_BaseCenter", new Vector3(-130, 0, 0));
		Set(playerBase, "m_BaseBorderHard", new Vector2(250, 300));
		Set(playerBase, "m_BaseBorderSoftZ", 250f);
		Set(playerBase, "m_NextDistrictOffset", 5f);
		return playerBase;
	}

	private void BuildBaseEditor()
	{
		if (m_PaidGoldBeforeStart)
		{
			Unibiller.PretendStoreAnswers(StandInPurchaseAnswer.Paid);
			InAppPurchases.Instance.Purchase(Array.Find(GameData.ShopItems, a_Item => a_Item.m_ItemID == "hc_100").GetInAppPurchaseID(), string.Empty, (a_Receipt, a_Transaction) => { }, null, null);
		}
		m_Medals = Array.Find(Player.Get().Challenges.m_Weekly, a_Challenge => a_Challenge.m_Definition.m_Type == GameData.EChallengeType.GetXMedals);
		m_Medals.m_CurrentCompleted = m_Medals.m_Definition.m_Goal;
		m_Medals.m_UnclaimedReward = true;
		// The audio controller that the start made holds the scene's menu music.
		AudioController audio = (AudioController)UnityEngine.Object.FindObjectOfType(typeof(AudioController));
		AudioClip song = new AudioClip();
		Set(song, "m_Length", 120f);
		Array.Find(audio.AudioCategories, a_Category => a_Category.Name == "Music").AudioItems = new[] { new AudioItem { Name = "MenuMusic", subItems = new[] { new AudioSubItem { Clip = song } } } };
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		Animation cameraAnimation = camera.AddComponent<Animation>();
		// The world camera looks down at the base.
		camera.transform.rotation = s_LookingDown;
		GameObject rig = new GameObject("CameraRig");
		camera.transform.parent = rig.transform;
		BaseEditorCameraController controller = rig.AddComponent<BaseEditorCameraController>();
		rig.AddComponent<PostRotate>();
		Set(controller, "m_CameraTransform", camera.transform);
		Set(controller, "m_CameraAnimation", cameraAnimation);

		GameObject editorObject = new GameObject("BaseEditor");
		InputManager input = editorObject.AddComponent<InputManager>();
		Set(controller, "m_InputManager", input);

		m_Popups = new GameObject("PopupManager").AddComponent<PopupManager>();
		AdvertisementPopup advert = PopupScene.Closed<AdvertisementPopup>("AdvertisementPopup");
		Deep(advert, "m_AdBig");
		Set(Get<object>(advert, "m_AdBig"), "m_AdKind", "Advert");
		Set(m_Popups, "m_AdvertisementPopUp", advert);
		DefenseResultsPopup defence = PopupScene.Closed<DefenseResultsPopup>("DefenseResultsPopup");
		foreach (string label in new[] { "m_WinsLabel:Replace_NumWins", "m_LossesLabel:Replace_NumLosses", "m_CreditsLabel:Replace_Credits", "m_TrophiesLabel:Replace_Value" })
		{
			Deep(defence, label.Split(':')[0]);
			Set(Get<object>(defence, label.Split(':')[0]), "m_Key", label.Split(':')[1]);
		}
		Set(m_Popups, "m_DefenseResultsPopup", defence);
		Set(m_Popups, "m_OkPopup", PopupScene.Closed<OkCancelPopup>("OkCancelPopup"));
		ShopItemPurchasedPopup gold = PopupScene.Closed<ShopItemPurchasedPopup>("ShopItemPurchasedPopup");
		Deep(gold, "m_ShopItemInfo");
		Set(m_Popups, "m_GoldPurchasedPopup", gold);
		Set(m_Popups, "m_ChallengeCompletePopup", PopupScene.Closed<ChallengeCompletePopup>("ChallengeCompletePopup"));
		Set(m_Popups, "m_SpendHCPopup", PopupScene.Closed<SpendHCPopup>("SpendHCPopup"));
		Set(m_Popups, "m_DistrictUnlockPopup", PopupScene.Closed<DistrictUnlockPopup>("DistrictUnlockPopup"));

		GameObject menuObject = new GameObject("BaseEditorMenu");
		m_Menu = menuObject.AddComponent<BaseEditorMenu>();
		Set(m_Menu, "m_InputManager", input);
		PlayerInfoBar bar = Add<PlayerInfoBar>("PlayerInfoBar", menuObject);
		Set(bar, "m_ScaleAnims", new[] { "ScaleUp", "ScaleDown" });
		Deep(bar, "m_AnimatedRankBar");
		// The counters' icons: each scales (its Animation) and flashes (its UITweenTargetColor) as its value ticks.
		foreach (string icon in new[] { "m_CreditsIcon", "m_CoinsIcon", "m_TrophiesIcon" })
		{
			GameObject go = new GameObject(icon);
			go.transform.parent = bar.transform;
			go.AddComponent<Animation>();
			Set(bar, icon, go.AddComponent<UISprite>());
			Set(go.AddComponent<UITweenTargetColor>(), "m_TweenTarget", go);
		}
		Deep(bar, "m_RankupAnimator");
		m_HUD = Add<BaseEditorHudScreen>("BaseEditorHudScreen", menuObject);
		foreach (Type screen in new[] { typeof(MissionScreen), typeof(EventBriefingScreen), typeof(ShopScreen), typeof(ManagePlayerScreen), typeof(AlliesScreen), typeof(ChallengesScreen), typeof(SelectAttackModeScreen) })
		{
			GameObject go = new GameObject(screen.Name);
			go.transform.parent = menuObject.transform;
			go.AddComponent(screen);
		}
		// The HUD's context panels: each plays one clip forward to show and backward to hide.
		foreach (string context in new[] { "m_NewsContext", "m_ChallengesContext", "m_ToolsContext.m_UnitSlotContext", "m_ToolsContext.m_HQUnitSlotContext", "m_ToolsContext.m_DestructibleContext", "m_ToolsContext.m_UpgradeStructureContext", "m_ToolsContext.m_UpgradeCollectStructureContext" })
		{
			SetPath(m_HUD, context + ".m_RootNode", Panel(m_HUD, context));
		}
		SetPath(m_HUD, "m_ToolsContext.m_UpgradeCollectStructureContext.m_CollectButtonTimer", Add<ButtonTimer>("CollectTimer", m_HUD.gameObject));
		SetPath(m_HUD, "m_BaseHQContext.m_RootNodes", new[] { Panel(m_HUD, "HQPanel") });
		SetPath(m_HUD, "m_BaseEditorContext.m_RootNodes", new[] { Panel(m_HUD, "BasePanel") });

		// Its menu wakes and starts first: BaseEditor's Awake and Start use the menu's screens.
		m_Editor = editorObject.AddComponent<BaseEditor>();
		Set(m_Editor, "m_BaseEditorMenu", m_Menu);
		// The locked-district prefab, whose in-world button has a collider, and the HQ level-up prefab, whose clip plays
		// on its own (the model is swapped 1.4 s in).
		DistrictUnlocker locked = new GameObject("DistrictLocked").AddComponent<DistrictUnlocker>();
		Set(locked, "m_Button", Add<InWorldButton>("Button", locked.gameObject));
		locked.GetComponentInChildren<InWorldButton>().gameObject.AddComponent<BoxCollider>();
		Set(m_Editor, "m_DistrictLockedPrefab", locked);
		GameObject levelUp = new GameObject("HQLevelUp");
		Add<Animation>("Model", levelUp).clip = Clip("HQLevelUp", 2f);
		Set(m_Editor, "m_HeadQuarterUpgradingPrefabs", new[] { levelUp });
		Set(m_Editor, "m_CameraController", controller);
		Set(m_Editor, "m_MenuMusicName", "MenuMusic");
		Set(m_Editor, "m_HQToBaseCamera", Clip("HQToBase", 1.5f));
		Set(m_Editor, "m_BaseToHQCamera", Clip("BaseToHQ", 1.5f));
		TranslationRotation hqOverview = new TranslationRotation();
		Set(hqOverview, "m_Position", new Vector3(0, 80, -60));
		Set(hqOverview, "m_Rotation", s_LookingDown);
		Set(m_Editor, "m_CameraHQOverviewInitialTransform", hqOverview);
		TranslationRotation baseOverview = new TranslationRotation();
		Set(baseOverview, "m_Position", s_BaseOverview);
		Set(baseOverview, "m_Rotation", s_LookingDown);
		Set(m_Editor, "m_CameraBaseOverviewInitialTransform", baseOverview);
	}

	private static AnimatedContextPanel Panel(Component a_Parent, string a_Name)
	{
		GameObject go = new GameObject(a_Name);
		go.transform.parent = a_Parent.transform;
		go.AddComponent<Animation>().clip = Clip(a_Name + "Anim", 0.25f);
		return go.AddComponent<AnimatedContextPanel>();
	}

	/// <summary>Gives the field its own object in the scene (whose references then get placeholders too).</summary>
	private static void Deep(Component a_Target, string a_Field)
	{
		GameObject go = new GameObject(a_Field);
		go.transform.parent = a_Target.transform;
		Set(a_Target, a_Field, go.AddComponent(Field(a_Target.GetType(), a_Field).FieldType));
	}

	/// <summary>Sets a serialized field by a dotted path, creating the [Serializable] holders on the way.</summary>
	private static void SetPath(object a_Target, string a_Path, object a_Value)
	{
		string[] names = a_Path.Split('.');
		for (int i = 0; i < names.Length - 1; i++)
		{
			FieldInfo holder = Field(a_Target.GetType(), names[i]);
			object next = holder.GetValue(a_Target);
			if (next == null)
			{
				next = Activator.CreateInstance(holder.FieldType, true);
				holder.SetValue(a_Target, next);
			}
			a_Target = next;
		}
		Set(a_Target, names[names.Length - 1], a_Value);
	}
}
