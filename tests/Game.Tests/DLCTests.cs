using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// DLCManager.StartUp on the offline server (an empty file list, then the login) and its login error
/// path (the error popup from Resources, retry, and the delay before a repeated error's popup).
/// </summary>
public class DLCTests : GameTestBase
{
	private static readonly Type s_DLCManager = typeof(StartupScreen).Assembly.GetType("DLCManager");

	private readonly MonoBehaviour m_Manager;
	private bool m_Finished;

	/// <summary>The objects StartupScreen starts from: the server backend and the scene's DLCManager, with its OnFinish set.</summary>
	public DLCTests()
	{
		ServerInitialiser initialiser = new GameObject("Startup").AddComponent<ServerInitialiser>();
		initialiser.UseLocalPlayerData = true;
		ServerAPI.CreateInstance(initialiser);
		m_Manager = (MonoBehaviour)new GameObject("DLCManager").AddComponent(s_DLCManager);
		PropertyInfo onFinish = s_DLCManager.GetProperty("OnFinish");
		onFinish.SetValue(m_Manager, Delegate.CreateDelegate(onFinish.PropertyType, (Action)(() => m_Finished = true), "Invoke"));
	}

	private void ServerError(ServerAPI.EErrorCode a_Error)
	{
		s_DLCManager.GetMethod("OnErrorLogin", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_Manager, new object[] { a_Error });
	}

	[Fact]
	public void StartUpWritesTheAssetTableThenLogsIn()
	{
		s_DLCManager.GetMethod("StartUp").Invoke(null, null);
		RunUntil(() => m_Finished);

		Assert.True(File.Exists(Path.Combine(m_DataPath, "AssetTable.bin")));
		Assert.NotNull(Player.Get().Data);
		Assert.False(((bool)s_DLCManager.GetMethod("HasDLCAsset").Invoke(m_Manager, new object[] { "Game" })));
	}

	[Fact]
	public void LoginErrorShowsAPopupWhoseRetryLogsIn()
	{
		Player.CreateInstance();
		ServerError(ServerAPI.EErrorCode.UserIsBanned);
		Engine.Tick();

		OkCancelPopup popup = UnityEngine.Object.FindObjectOfType<OkCancelPopup>();
		Assert.True(popup.IsActive());
		Assert.Equal("Label_Error_LoginFailedBecauseOfBan_Title", Key(popup, "Title"));
		Assert.Equal("Label_Error_LoginFailedBecauseOfBan", Key(popup, "Message"));
		Assert.Equal("Button_Retry", Key(popup, "OkButton/Label"));

		popup.transform.Find("OkButton").gameObject.SendMessage("OnClick");
		RunUntil(() => m_Finished);
		Engine.Tick();
		Assert.True(popup == null);
		Assert.NotNull(Player.Get().Data);

		// A repeated error waits 15 s before its popup.
		ServerError(ServerAPI.EErrorCode.LoginFailedBecauseOfRaid);
		RunUntil(() => Time.time > 14f, 1000);
		Assert.Null(UnityEngine.Object.FindObjectOfType<OkCancelPopup>());
		RunUntil(() => UnityEngine.Object.FindObjectOfType<OkCancelPopup>() != null, 60);
		Assert.Equal("Label_Error_LoginFailedBecauseOfRaid", Key(UnityEngine.Object.FindObjectOfType<OkCancelPopup>(), "Message"));
	}
}
