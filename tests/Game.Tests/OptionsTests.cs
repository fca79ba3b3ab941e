/*
 * Drives the options screen and its two popups by clicks, for a player logged in offline, and
 * checks the results in PlayerPrefs, the player's fields, the logged URLs and the saved
 * Player.xml. Each test calls BuildOptions first. It logs in, loads the text tables, builds the
 * screen with its popups closed and wired into it, then ticks once so the components start. The
 * constructor and Dispose reset the static guides flag and the Facebook login around each test.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Options and notification settings (OptionsScreen and NotificationsPopup down to
/// Player.ApplyDisabledNotifications on the offline server, guides in PlayerPrefs "EnabledGuides") and link or
/// reset the account (AccountPopup with the Facebook stand-in).
/// </summary>
public class OptionsTests : UiTestBase
{
	private OptionsScreen m_Options;
	private NotificationsPopup m_Notifications;
	private AccountPopup m_Account;
	private PopupManager m_Popups;

	public OptionsTests()
	{
		// Both values live outside the test object, so without this reset a guides click or a
		// Facebook login in one test would carry into the next.
		SetStatic(typeof(TutorialUtils), "m_GuidesEnabled", -1);
		FB.Logout();
	}

	public override void Dispose()
	{
		FB.Logout();
		SetStatic(typeof(TutorialUtils), "m_GuidesEnabled", -1);
		base.Dispose();
	}

	/// <summary>The options screen with its popups, sitting closed as the scene holds them, and the scene's PopupManager.</summary>
	private Player BuildOptions()
	{
		Player player = LogInOffline();
		LoadTexts();
		BuildScene(() =>
		{
			m_Popups = AddPopupManager();
			m_Options = Add<OptionsScreen>("Options");
			m_Notifications = Add<NotificationsPopup>("NotificationsPopup", m_Options.gameObject);
			m_Notifications.gameObject.SetActive(false);
			m_Account = Add<AccountPopup>("AccountPopup", m_Options.gameObject);
			Set(m_Account, "m_LoggedInAsGuestLabel", "$Guest");
			Set(m_Account, "m_LoggedInViaFacebookLabel", "$Facebook");
			UILabel commander = Add<UILabel>("Commander", m_Account.gameObject);
			commander.localize.key = "Replace_PlayerName";
			Set(m_Account, "m_CommanderNameUILabel", commander);
			m_Account.gameObject.SetActive(false);
			Set(m_Options, "m_NotificationsPopup", m_Notifications);
			Set(m_Options, "m_AccountPopup", m_Account);
		});
		// Runs Start on the new components before any click; the guides checkbox is expected to be
		// checked right after this.
		Engine.Tick();
		return player;
	}

	[Fact]
	public void OptionsSetGuidesOpenLinksAndSendNotificationSettings()
	{
		Player player = BuildOptions();
		UICheckbox guides = Get<UICheckbox>(m_Options, "m_GuidesButton");
		Assert.True(guides.isChecked);
		Click(guides.gameObject);
		// With a default of 1, this passes only if the click wrote 0, not if the key is missing.
		Assert.Equal(0, PlayerPrefs.GetInt("EnabledGuides", 1));
		Assert.False(TutorialUtils.IsGuidesFlagEnabled());

		// Opening a URL is seen only through its log line, so both clicks run inside the capture.
		string log = CaptureLog(() =>
		{
			Click(Get<Button3D>(m_Options, "m_PrivacyPolicyButton").gameObject);
			Click(Get<Button3D>(m_Options, "m_CustomerSupportButton").gameObject);
		});
		Assert.Contains("Application.OpenURL: " + GameData.OptionsScreenURLs.PrivacyPolicyURL, log);
		Assert.Contains("Application.OpenURL: " + GameData.OptionsScreenURLs.CustomerSupportURL, log);

		Click(Get<GameObject>(m_Options, "m_NotificationsButton"));
		Assert.True(m_Notifications.IsActive());
		UICheckbox foundry = Get<UICheckbox>(m_Notifications, "m_FoundryNotificationCheckbox");
		UICheckbox social = Get<UICheckbox>(m_Notifications, "m_SocialNotificationCheckbox");
		Assert.True(foundry.isChecked);
		// Foundry is clicked once and social twice, so social goes off and back on and only
		// Foundry ends up disabled.
		Click(foundry.gameObject);
		Click(social.gameObject);
		Click(social.gameObject);
		Assert.Equal(Player.ENotificationTypes.Foundry, player.DisabledNotifications);
		Assert.False(player.FoundryNotificationsEnabled);
		Assert.True(player.SocialNotificationsEnabled);

		// Back applies the settings: the offline server saves them.
		Click(Get<GameObject>(m_Notifications, "m_BackButton"));
		Assert.False(m_Notifications.IsActive());
		// The offline server writes the player to Player.xml in the test data path, with the
		// disabled flags stored by name.
		string save = File.ReadAllText(Path.Combine(m_DataPath, "Player.xml"));
		Assert.Contains("<DisabledNotifications>Foundry</DisabledNotifications>", save);

		Click(Get<GameObject>(m_Options, "m_AccountButton"));
		Assert.True(m_Account.IsActive());
	}

	[Fact]
	public void AccountPopupLinksFacebookAndShowsTheProfile()
	{
		Player player = BuildOptions();
		Click(Get<GameObject>(m_Options, "m_AccountButton"));
		Assert.Equal(player.Name, Get<UILabel>(m_Account, "m_CommanderNameUILabel").text);
		Assert.Equal("Guest", Get<UILabel>(m_Account, "m_LoggedInAsUILabel").text);
		Assert.True(Get<GameObject>(m_Account, "m_NotLoggedInNode").activeSelf);
		Assert.False(Get<GameObject>(m_Account, "m_LoggedInNode").activeSelf);

		// No wait follows this click: the login and the popup's refresh finish inside it, and both
		// waiting screens are already hidden.
		Click(Get<GameObject>(m_Account, "m_LogInButton"));
		Assert.True(FB.IsLoggedIn);
		Assert.True(Get<GameObject>(m_Account, "m_LoggedInNode").activeSelf);
		Assert.Equal("Facebook", Get<UILabel>(m_Account, "m_LoggedInAsUILabel").text);
		Assert.Equal("Stand-in User", Get<UILabel>(m_Account, "m_FacebookNameLabel").text);
		Assert.False(m_Popups.WaitingScreen.activeSelf);
		Assert.False(m_Popups.InvisibleWaitingScreen.activeSelf);
		// The stand-in user has no picture address: no avatar.
		Assert.False(Get<UITexture>(m_Account, "m_Avatar").enabled);

		Click(Get<GameObject>(m_Account, "m_BackButton"));
		Assert.False(m_Account.IsActive());
	}

	[Fact]
	public void ResetAsksFirstThenRestartsOnTheInitialData()
	{
		Player player = BuildOptions();
		UnityEngine.Object.Instantiate(Resources.Load("Sounds/GSAudioController"));
		bool done = false;
		// The credit grant completes through a callback, so the test waits for it; the final check
		// then shows the extra 500 gone.
		player.DebugAddCredits(500, () => done = true);
		RunUntil(() => done);
		int credits = player.Credits;
		Click(Get<GameObject>(m_Options, "m_AccountButton"));

		Click(Get<GameObject>(m_Account, "m_ResetButton"));
		OkCancelPopup confirm = m_Popups.OkCancelPopup;
		Assert.True(confirm.IsActive());
		Assert.Equal("Label_ResetWarningUnlinked", confirm.GetMessageLabelText().key);
		// Credits still include the 500: nothing is reset before the OK button.
		Assert.Equal(credits, player.Credits);

		Click(Get<GameObject>(confirm, "m_OkButton"));
		// The restart loads the startup scene over several frames, so the test ticks until that
		// scene is current.
		RunUntil(() => Application.loadedLevelName == LoadLevelUtil.StartupSceneName);
		Assert.False(Player.TryGetInstance(out player));
		string save = File.ReadAllText(Path.Combine(m_DataPath, "Player.xml"));
		Assert.Contains("<Credits>" + GameData.InitialPlayerData.m_Credits + "</Credits>", save);
	}
}
