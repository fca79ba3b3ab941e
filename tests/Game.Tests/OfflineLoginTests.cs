using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// J03/J05/J08: the offline login as the program runs it, on the shipped game data.
/// </summary>
public class OfflineLoginTests : IDisposable
{
	private readonly string m_DataPath;

	public OfflineLoginTests()
	{
		m_DataPath = Path.Combine(Path.GetTempPath(), "OfflineLoginTests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", m_DataPath);
		Engine.Reset();
		ServerAPI.DestroyInstance();
	}

	public void Dispose()
	{
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		Engine.Reset();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
		Directory.Delete(m_DataPath, true);
	}

	[Fact]
	public void LocalLoginBuildsThePlayerFromTheGameData()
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

		Assert.True(Engine.RunUntil(() => loggedIn || error.HasValue, 300));
		Assert.Null(error);
		Player player = Player.Get();
		Assert.Equal(GameData.InitialPlayerData.m_Rank, player.Rank);
		Assert.Contains(player.Data.m_AvailableUnits, a_Unit => a_Unit != null);
		Assert.True(player.Challenges.NumChallenges > 0);
		Assert.Equal(GameData.Challenges.m_Daily[0], player.Challenges.m_Daily[0].m_Definition);
		Assert.True(player.Challenges.m_DailyDeadlineUTC > 0);
		Assert.True(player.Energy > 0);
	}
}
