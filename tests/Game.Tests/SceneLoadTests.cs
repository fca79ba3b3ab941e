/*
 * Drives LoadLevelUtil with scene builders registered on the engine. A load pauses the game, and
 * FinishHQStart plays the base editor's part to end it; the PauseTestBase Dispose undoes any pause
 * left behind. Other tests restart the whole start-up through StartupSceneHost and check that
 * quitting waits a few frames before the prefs file is written.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// LoadLevelUtil's scene change behind the loading screen (the HQ), RestartApplication back to
/// StartupScene through the host's start, and QuitApplication.
/// </summary>
public class SceneLoadTests : PauseTestBase
{
	/// <summary>What the HQ scene's BaseEditor does once it has started.</summary>
	private static void FinishHQStart()
	{
		// Unpauses before reporting the load as finished. Afterwards the test expects timeScale 1
		// and the loading screen hidden.
		PauseManager.Unpause();
		LoadLevelUtil.FinishedLoading();
	}

	[Fact]
	public void LoadHQShowsTheLoadingScreenUntilTheSceneHasFinished()
	{
		StartupSceneHost.Register(null);
		LoadingScreen.CreateInstance();
		// The scene's tips for the menus.
		Set(LoadingScreen.Get(), "m_MenusLocalisedTips", new[] { "Label_Tip_Menus" });
		bool loadingScreenUpWhenLoaded = false;
		// The builder records whether the loading screen is up while the base editor scene is
		// built. RunUntil waits for this flag, so the test times out if the screen was not shown.
		Engine.RegisterScene(LoadLevelUtil.BaseEditorSceneName, () => loadingScreenUpWhenLoaded = LoadingScreen.Get().gameObject.activeSelf);

		LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		Assert.True(LoadLevelUtil.CurrentlyLoading);
		Assert.Equal("Label_Tip_Menus", LoadingScreen.Get().transform.Find("NormalLoadScreen/TipsLabel").GetComponent<UILabel>().localize.key);
		RunUntil(() => loadingScreenUpWhenLoaded);

		// The loaded level name is the player base scene, while the phase reports BaseEditor.
		Assert.Equal(LoadLevelUtil.PlayerBaseSceneName, Application.loadedLevelName);
		Assert.Equal(LoadLevelUtil.EGamePhase.BaseEditor, LoadLevelUtil.GetGamePhase());
		// The load leaves time stopped until FinishHQStart unpauses it.
		Assert.True(PauseManager.IsPaused());
		Assert.Equal(0f, Time.timeScale);
		FinishHQStart();
		Assert.False(LoadingScreen.Get().gameObject.activeSelf);
		Assert.False(LoadLevelUtil.CurrentlyLoading);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void RestartApplicationRunsTheStartAgain()
	{
		// A save with every tutorial stage done lets the start-up go straight to the HQ; after the
		// restart this is checked again.
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Player.AllTutorialStages.xml"), Path.Combine(m_DataPath, "Player.xml"));
		StartupSceneHost.Register(null);
		Assert.Equal(LoadLevelUtil.PlayerBaseSceneName, StartupSceneHost.Run(3000));
		FinishHQStart();
		ServerAPI firstServer = ServerAPI.Get();
		Player firstPlayer = Player.Get();
		// Cleared so the list afterwards holds only the scenes the restart loads.
		StartupSceneHost.LoadedScenes.Clear();

		LoadLevelUtil.RestartApplication();
		Assert.True(LoadingScreen.Get().gameObject.activeSelf);
		RunUntil(() => StartupSceneHost.LoadedScenes.Contains(LoadLevelUtil.BaseEditorSceneName), 3000);

		// The pools scene, loaded once, stays.
		Assert.Equal(new[] { LoadLevelUtil.StartupSceneName, LoadLevelUtil.PlayerBaseSceneName, LoadLevelUtil.BaseEditorSceneName }, StartupSceneHost.LoadedScenes);
		// The restart builds a new server and a new player instead of reusing the old ones.
		Assert.NotSame(firstServer, ServerAPI.Get());
		Assert.NotSame(firstPlayer, Player.Get());
		Assert.True(Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.All));
		// The restart must not leave a second AudioController behind.
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(AudioController)));
	}

	[Fact]
	public void QuitApplicationStopsTimeThenQuitsTwoFramesLater()
	{
		PlayerPrefs.SetInt("Quit", 1);
		string prefs = Path.Combine(m_DataPath, "PlayerPrefs.json");

		LoadLevelUtil.QuitApplication();
		Engine.Tick();
		Assert.Equal(0f, Time.timeScale);
		// After one tick time is stopped but prefs are not yet written; they appear only by the
		// third tick.
		Assert.False(File.Exists(prefs));
		Engine.Tick();
		Engine.Tick();
		Assert.True(File.Exists(prefs));
	}
}
