using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does the engine's part for the game's first scene: registers the StartupScene builder (and notes the scenes the
/// game loads next, which it builds nothing for), loads StartupScene and runs frames until the game has loaded its
/// next scene. Used by Program and by the tests.
/// </summary>
public static class StartupSceneHost
{
	/// <summary>Plain values the scene would carry for ApplicationSettings.</summary>
	public const string c_BundleIdentifier = "com.example.game";
	public const string c_BundleVersion = "1.0.0";

	private static readonly List<string> s_LoadedScenes = new List<string>();

	/// <summary>The scenes registered here (StartupScene, the pools scene, the HQ and attack scenes) in the order they loaded since Register.</summary>
	public static IList<string> LoadedScenes
	{
		get { return s_LoadedScenes; }
	}

	/// <summary>
	/// Registers the StartupScene builder (ServerInitialiser set from the arguments: a_ServerURL null means the
	/// offline server) and, for the scenes the start leads to, builders that only note the load (empty scenes).
	/// </summary>
	public static void Register(string a_ServerURL)
	{
		s_LoadedScenes.Clear();
		Engine.RegisterScene(LoadLevelUtil.StartupSceneName, delegate()
		{
			s_LoadedScenes.Add(LoadLevelUtil.StartupSceneName);
			BuildStartupScene(a_ServerURL);
		});
		foreach (string name in new string[] { LoadLevelUtil.ObjectPoolsSceneName, LoadLevelUtil.PlayerBaseSceneName, LoadLevelUtil.BaseEditorSceneName, LoadLevelUtil.BaseAttackSceneName })
		{
			string scene = name;
			Engine.RegisterScene(scene, delegate()
			{
				s_LoadedScenes.Add(scene);
				Debug.Log("Host: scene '" + scene + "' holds nothing here");
			});
		}
	}

	/// <summary>The objects of StartupScene; the engine fills their other references with blank placeholders.</summary>
	public static void BuildStartupScene(string a_ServerURL)
	{
		GameObject screen = new GameObject("StartupScreen");
		ServerInitialiser initialiser = screen.AddComponent<ServerInitialiser>();
		if (a_ServerURL == null)
		{
			initialiser.UseLocalPlayerData = true;
		}
		else
		{
			initialiser.ServerURL = a_ServerURL;
		}
		StartupScreen startup = screen.AddComponent<StartupScreen>();
		// The scene's skip-tutorial popup (the code never opens it) sits inactive, as a popup does until shown.
		GameObject popup = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI/ErrorOkCancelPopup"));
		popup.SetActive(false);
		popup.transform.parent = screen.transform;
		SetSerialized(startup, "m_SkipTutorialPopup", popup.GetComponent<OkCancelPopup>());

		new GameObject("DLCManager").AddComponent(GameType("DLCManager"));
		new GameObject("DownloadManager").AddComponent<DownloadManager>();

		// ApplicationSettings has no setters: the scene carries its values in serialized fields.
		ApplicationSettings settings = new GameObject("ApplicationSettings").AddComponent<ApplicationSettings>();
		SetSerialized(settings, "m_BundleIdentifier", c_BundleIdentifier);
		SetSerialized(settings, "m_BundleVersion", c_BundleVersion);
	}

	/// <summary>
	/// Loads StartupScene and ticks until a scene other than StartupScene and the pools scene is loaded (for the HQ or
	/// the tutorial raid, playerbase01 and its additive scene) or a_MaxFrames pass. Returns the scene reached, or null.
	/// </summary>
	public static string Run(int a_MaxFrames)
	{
		Application.LoadLevel(LoadLevelUtil.StartupSceneName);
		int start = Time.frameCount;
		Engine.RunUntil(ReachedNextScene, a_MaxFrames);
		string reached = ReachedNextScene() ? Application.loadedLevelName : null;
		Debug.Log("Host: " + (reached != null ? "reached scene '" + reached + "'" : "no next scene") + " after " + (Time.frameCount - start) + " frames");
		return reached;
	}

	private static bool ReachedNextScene()
	{
		string level = Application.loadedLevelName;
		if (level == LoadLevelUtil.StartupSceneName || level == LoadLevelUtil.ObjectPoolsSceneName || string.IsNullOrEmpty(level))
		{
			return false;
		}
		return level != LoadLevelUtil.PlayerBaseSceneName || s_LoadedScenes.Contains(LoadLevelUtil.BaseEditorSceneName)
			|| s_LoadedScenes.Contains(LoadLevelUtil.BaseAttackSceneName);
	}

	/// <summary>A game script that is internal to the game's assembly, by name (as a scene names its scripts).</summary>
	private static Type GameType(string a_Name)
	{
		return typeof(StartupScreen).Assembly.GetType(a_Name, true);
	}

	private static void SetSerialized(object a_Target, string a_Field, object a_Value)
	{
		a_Target.GetType().GetField(a_Field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(a_Target, a_Value);
	}
}
