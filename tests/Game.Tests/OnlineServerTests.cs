using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The online path against the stand-in of the game's server (stubs/GameServer) started in-process on
/// a free loopback port: the device handshake and login through RemoteServerAPI, a changing operation, the
/// stored client record, server error codes, the session signature, connection errors and the session timeout.
/// </summary>
public class OnlineServerTests : GameTestBase
{
	private readonly GameServer.Server m_Server = new GameServer.Server(FreePort());
	private readonly TextWriter m_Console = Console.Out;
	private readonly StringWriter m_Log = new StringWriter();

	public OnlineServerTests()
	{
		// The stand-in logs each route it answers (route -> status [code]) on the console; the tests read that log.
		Console.SetOut(TextWriter.Synchronized(m_Log));
		m_Server.Start();
	}

	public override void Dispose()
	{
		m_Server.Stop();
		Console.SetOut(m_Console);
		base.Dispose();
	}

	[Fact]
	public void HandshakeLoginRenameAndSecondStartReuseTheClient()
	{
		// A new device creates its client, then its first login ends asking for a restart (RemoteServerAPI.LoginSession).
		Assert.Equal(ServerAPI.EErrorCode.InvalidAssetFilesHash, LogInOnline(m_Server.BaseURL));
		Assert.Equal(1, Count("Client/Create -> 200"));

		Restart();
		Assert.Null(LogInOnline(m_Server.BaseURL));
		Player player = Player.Get();
		Assert.True(player.Data.m_UserId > 0);
		bool renamed = false;
		player.Rename("Tester", a_Completed => renamed = true, a_Error => Assert.Fail("rename failed: " + a_Error));
		RunUntil(() => renamed);
		Assert.Equal("Tester", player.Data.m_Name);

		// The next start finds the stored client record and reads the new name back through Session/GetUser.
		Restart();
		Assert.Null(LogInOnline(m_Server.BaseURL));
		Assert.Equal("Tester", Player.Get().Data.m_Name);
		Assert.Equal(1, Count("Client/Create -> 200"));
		Assert.Equal(3, Count("Session/LoginClient -> 200"));
	}

	[Fact]
	public void TakenNameReachesTheCallerAsNameAlreadyUsed()
	{
		NewDevice("first");
		Rename("Taken");

		NewDevice("second");
		ServerAPI.EErrorCode? error = null;
		Player.Get().Rename("Taken", a_Completed => Assert.Fail("a taken name was given"), a_Error => error = a_Error);
		RunUntil(() => error.HasValue);

		Assert.Equal(ServerAPI.EErrorCode.NameAlreadyUsed, error);
		Assert.Equal(string.Empty, Player.Get().Data.m_Name);
		// An accepted error neither restarts nor shows a popup.
		Assert.NotNull(ServerAPI.Get());
		Assert.Null(Object.FindObjectOfType<OkCancelPopup>());
	}

	[Fact]
	public void QueuedRequestsPassInOrderAndAStaleSessionSignatureIsRefused()
	{
		NewDevice("device");
		// Queued in one frame: each is signed with a growing request index, which the server accepts only in order.
		Player.Get().Rename("One", null, null);
		Player.Get().Rename("Two", null, null);
		Player.Get().Rename("Three", null, null);
		RunUntil(() => Count("Session/Rename -> 200") == 3);
		RunUntil(() => Player.Get().Data.m_Name == "Three");

		// The same client logs in again elsewhere: the server's session key changes, so the player's next request
		// carries a signature made with the old key.
		RemoteServerAPI other = new RemoteServerAPI(m_Server.BaseURL, m_Server.BaseURL);
		other.SetPlayerUpdateCache(new PlayerUpdateCache(null));
		PlayerData otherData = null;
		other.LoginPlayer(null, (a_Data, a_LoginUTC) => otherData = a_Data, a_Error => Assert.Fail("login failed: " + a_Error));
		RunUntil(() => otherData != null);
		Assert.Equal("Three", otherData.m_Name);

		bool called = false;
		Player.Get().Rename("Stale", a_Completed => called = true, a_Error => called = true);
		RunUntil(() => Count("Session/Rename -> 401 401001") == 1);
		Engine.Tick();

		// The refusal is not one Rename accepts: the game restarts (ErrorUtils.ProcessRestartError).
		Assert.False(called);
		Assert.Null(Player.Get());
		Assert.Equal(4, Count("Session/Rename"));
	}

	[Fact]
	public void ServerIdIsStableAcrossRunsAndFollowsTheIdentifier()
	{
		// The same identifier must name the same client record in every run (string.GetHashCode would not).
		Assert.Equal("2266807312", new RemoteServerAPI("http://127.0.0.1:1/", "http://127.0.0.1:1/").ServerID);
		Assert.NotEqual("2266807312", new RemoteServerAPI("http://127.0.0.1:1/", "http://127.0.0.1:2/").ServerID);

		ServerInitialiser initialiser = new GameObject("Startup").AddComponent<ServerInitialiser>();
		initialiser.ServerURL = "http://127.0.0.1:1/";
		initialiser.OverrideServerIdentifier = "http://127.0.0.1:2/";
		ServerAPI.CreateInstance(initialiser);
		Assert.Equal(new RemoteServerAPI("http://127.0.0.1:1/", "http://127.0.0.1:2/").ServerID, ServerAPI.Get().ServerID);
	}

	[Fact]
	public void ConnectionErrorShowsRetryQuitAndRetrySendsAgain()
	{
		GameServer.Server late = new GameServer.Server(FreePort());
		try
		{
			ServerAPI.EErrorCode? error = null;
			StartLogIn(late.BaseURL, null, a_Error => error = a_Error);
			RunUntil(() => Object.FindObjectOfType<OkCancelPopup>() != null);
			OkCancelPopup popup = Object.FindObjectOfType<OkCancelPopup>();
			Assert.Equal("Label_ConnectionError_Title", Key(popup, "Title"));
			Assert.Equal("Label_CheckNetwork", Key(popup, "Message"));
			Assert.Equal("Button_Retry", Key(popup, "OkButton/Label"));
			Assert.Equal("Button_Quit", Key(popup, "CancelButton/Label"));
			Assert.Null(error);

			// Retry once the server is there: the same request is sent again and the handshake goes on.
			late.Start();
			popup.transform.Find("OkButton").gameObject.SendMessage("OnClick");
			RunUntil(() => error.HasValue);
			Assert.Equal(ServerAPI.EErrorCode.InvalidAssetFilesHash, error);
		}
		finally
		{
			late.Stop();
		}
	}

	[Fact]
	public void SessionTimesOutAfterItsLastRequest()
	{
		NewDevice("device");
		RunFor(300f);
		Rename("Kept");

		// 570 s after the rename, not after the login.
		RunFor(560f);
		Assert.Null(Object.FindObjectOfType<OkCancelPopup>());
		RunFor(20f);
		OkCancelPopup popup = Object.FindObjectOfType<OkCancelPopup>();
		Assert.NotNull(popup);
		Assert.Equal("Label_TimeOut_Title", Key(popup, "Title"));
		Assert.True(PauseManager.IsPaused());

		popup.transform.Find("OkButton").gameObject.SendMessage("OnClick");
		Assert.Null(ServerAPI.Get());
		Assert.False(Session.Instance.IsAlive);
	}

	/// <summary>A device with its own persistent data: its client is created, then it logs in as after the restart.</summary>
	private void NewDevice(string a_Name)
	{
		string path = Path.Combine(m_DataPath, a_Name);
		Directory.CreateDirectory(path);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", path);
		Restart();
		Assert.Equal(ServerAPI.EErrorCode.InvalidAssetFilesHash, LogInOnline(m_Server.BaseURL));
		Restart();
		Assert.Null(LogInOnline(m_Server.BaseURL));
	}

	/// <summary>
	/// Builds ServerInitialiser as the start does with --server, creates the ServerAPI and logs in; returns the
	/// login's error, or null when it succeeded.
	/// </summary>
	private static ServerAPI.EErrorCode? LogInOnline(string a_URL)
	{
		bool loggedIn = false;
		ServerAPI.EErrorCode? error = null;
		StartLogIn(a_URL, () => loggedIn = true, a_Error => error = a_Error);
		RunUntil(() => loggedIn || error.HasValue);
		return error;
	}

	private static void StartLogIn(string a_URL, Action a_LoggedIn, Action<ServerAPI.EErrorCode> a_Error)
	{
		ServerInitialiser initialiser = new GameObject("Startup").AddComponent<ServerInitialiser>();
		initialiser.ServerURL = a_URL;
		AddDLCManager();
		ServerAPI.CreateInstance(initialiser);
		Player.CreateInstance();
		Player.Get().LogIn(null, a_LoggedIn, a_Error);
	}

	private static void Rename(string a_Name)
	{
		bool renamed = false;
		Player.Get().Rename(a_Name, a_Completed => renamed = true, a_Error => Assert.Fail("rename failed: " + a_Error));
		RunUntil(() => renamed);
	}

	private static void RunFor(float a_Seconds)
	{
		float end = Time.realtimeSinceStartup + a_Seconds;
		RunUntil(() => Time.realtimeSinceStartup >= end, (int)(a_Seconds * 31));
	}

	private int Count(string a_LogLine)
	{
		return Regex.Matches(m_Log.ToString(), Regex.Escape(a_LogLine)).Count;
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}
}
