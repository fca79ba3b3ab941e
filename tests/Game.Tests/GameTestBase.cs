using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the tests that run the game: its own persistent data folder, a fresh engine world, and the offline
/// login as the program runs it (ServerInitialiser, ServerAPI.CreateInstance, Player.CreateInstance, LogIn).
/// </summary>
public abstract class GameTestBase : IDisposable
{
	protected readonly string m_DataPath;

	protected GameTestBase()
	{
		m_DataPath = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(m_DataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", m_DataPath);
		Engine.Reset();
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		MissionLoader.ResetState();
		// The analytics singleton is a plain object: it would keep the components of an earlier test's world.
		typeof(AnalyticsManager).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public virtual void Dispose()
	{
		// The scenes that a test loads hold no objects, so nothing calls this as a loaded scene does.
		if (LoadingScreen.DoesInstanceExist())
		{
			LoadLevelUtil.FinishedLoading();
		}
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		MissionLoader.ResetState();
		Engine.Reset();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
		Directory.Delete(m_DataPath, true);
	}

	/// <summary>
	/// Logs in on the offline server with the shipped game data and returns the player.
	/// </summary>
	protected static Player LogInOffline()
	{
		GameObject startup = new GameObject("Startup");
		ServerInitialiser initialiser = startup.AddComponent<ServerInitialiser>();
		initialiser.UseLocalPlayerData = true;
		// DLCManager is internal to the game's assembly; AssetManager needs its instance.
		new GameObject("DLCManager").AddComponent(typeof(ServerInitialiser).Assembly.GetType("DLCManager"));

		ServerAPI.CreateInstance(initialiser);
		Player.CreateInstance();
		bool loggedIn = false;
		ServerAPI.EErrorCode? error = null;
		Player.Get().LogIn(null, () => loggedIn = true, a_Error => error = a_Error);
		RunUntil(() => loggedIn || error.HasValue);
		Assert.Null(error);
		return Player.Get();
	}

	/// <summary>
	/// Ticks the engine until the condition holds; fails the test when it does not within the frames.
	/// </summary>
	protected static void RunUntil(Func<bool> a_Done, int a_MaxFrames = 600)
	{
		Assert.True(Engine.RunUntil(a_Done, a_MaxFrames), "the engine ran out of frames");
	}
}
