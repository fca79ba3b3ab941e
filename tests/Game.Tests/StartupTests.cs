/*
 * Runs the start-up scene builder on the offline server from a fresh data directory and checks
 * which scene and mission each kind of save leads to. The constructor empties the directory,
 * points PERSISTENT_DATA_PATH at it and resets the engine. Dispose tears down the engine,
 * singletons and mission state and deletes the directory. The tests differ only in the Player.xml
 * placed there before Register and Run: none, every tutorial stage, or stages up to PvPBriefing.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests that run it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Through the start: the host's StartupScene builder on the offline server, ticked until the game
/// loads its next scene.
/// </summary>
public class StartupTests : IDisposable
{
	private const int c_MaxFrames = 3000;

	/// <summary>
	/// Static, so every test in the class shares one directory, named with a GUID to keep separate
	/// runs apart; the constructor deletes and recreates it so each test starts empty.
	/// </summary>
	private static readonly string s_DataPath = Path.Combine(Path.GetTempPath(), "StartupTests-" + Guid.NewGuid().ToString("N"));

	public StartupTests()
	{
		if (Directory.Exists(s_DataPath))
		{
			Directory.Delete(s_DataPath, true);
		}
		Directory.CreateDirectory(s_DataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", s_DataPath);
		Engine.Reset();
	}

	public void Dispose()
	{
		// The scenes after StartupScene hold no objects, so nothing calls this as a loaded scene does.
		if (LoadingScreen.DoesInstanceExist())
		{
			LoadLevelUtil.FinishedLoading();
		}
		// The directory is removed last, after the engine and singletons that could write to it
		// are gone.
		Engine.Reset();
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		MissionLoader.ResetState();
		Directory.Delete(s_DataPath, true);
	}

	[Fact]
	public void FreshStartLoadsTheTutorialMission()
	{
		StartupSceneHost.Register(null);

		string reached = StartupSceneHost.Run(c_MaxFrames);

		// With no save, the start must lead into the tutorial mission and its route's scene.
		GameData.MissionDefinition tutorial = GameData.MissionDescriptions.Find(a_Mission => a_Mission.MissionType == GameData.EMissionType.TUTORIAL);
		Assert.Equal(tutorial.MissionID, MissionLoader.CurrentMission.MissionID);
		string missionScene;
		Assert.True(GameData.GetSceneNameForRouteID(tutorial.RouteID, out missionScene));
		Assert.Equal(missionScene, reached);
		Assert.True(Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.TutorialStart));
		Assert.Equal("OK", Localization.Localize("Button_OK"));
		Assert.Equal(1.0f, AudioController.GetCategoryVolume("Music"));
		Assert.True(InAppPurchases.Exists());
		Assert.Equal(StartupSceneHost.c_BundleIdentifier, ApplicationSettings.BundleIdentifier);
	}

	[Fact]
	public void CompletedTutorialStartsInTheHQ()
	{
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Player.AllTutorialStages.xml"), Path.Combine(s_DataPath, "Player.xml"));
		StartupSceneHost.Register(null);

		string reached = StartupSceneHost.Run(c_MaxFrames);

		Assert.Equal(LoadLevelUtil.PlayerBaseSceneName, reached);
		Assert.Contains(LoadLevelUtil.BaseEditorSceneName, StartupSceneHost.LoadedScenes);
		Assert.Null(MissionLoader.CurrentMission);
	}

	[Fact]
	public void SaveAtThePvPBriefingStartsTheTutorialRaid()
	{
		string save = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Player.AllTutorialStages.xml"));
		// The stage list replaces "All", so the save claims the tutorial up to PvPBriefing and
		// nothing after it.
		File.WriteAllText(Path.Combine(s_DataPath, "Player.xml"), save.Replace(">All<", ">TutorialStart CoreGame Fusion Fuel Mission01 District01 Foundry PvPBriefing<"));
		StartupSceneHost.Register(null);

		string reached = StartupSceneHost.Run(c_MaxFrames);

		Assert.Equal(LoadLevelUtil.PlayerBaseSceneName, reached);
		Assert.Contains(LoadLevelUtil.BaseAttackSceneName, StartupSceneHost.LoadedScenes);
		Assert.IsType<PVPPlayableMission>(MissionLoader.CurrentMission);
	}
}
