/*
 * Pause menu screen for a running mission. Home and restart each ask for confirmation in the
 * shared OK/Cancel popup. Confirming reports the quit to the player backend behind a waiting
 * screen, then forces the squad's game over, and either the HQ load or the retry flow runs from
 * the squad's OnGameEnd event. The normal pause and unpause paths leave PVP missions running; only
 * the forced calls inside EndMission touch them. Back unpauses and returns to the previous screen.
 */
using System;
using UnityEngine;

public sealed class PauseScreen : ScreenBase
{
	[SerializeField]
	private GameObject m_HomeButton;

	[SerializeField]
	private GameObject m_RestartButton;

	[SerializeField]
	private GameObject m_HelpButton;

	[SerializeField]
	private GameObject m_KillAllEnemiesButton;

	[SerializeField]
	private GameObject m_DefeatButton;

	[SerializeField]
	private GameObject m_ToggleTargetingButton;

	[SerializeField]
	private string m_ConfirmationTitleLabel = "Label_UnsavedProgressLost_Title";

	[SerializeField]
	private string m_ConfirmationOkLabel;

	[SerializeField]
	private string m_ConfirmationCancelLabel;

	[SerializeField]
	private string m_ConfirmationHQMessageLabel = "Label_UnsavedProgressLostHQ";

	[SerializeField]
	private string m_ConfirmationRetryMessageLabel = "Label_RetryMission";

	/// <summary>
	/// Initialised only when the retry path opens the mission screen; OnDestroy releases it.
	/// </summary>
	private RetryNextFlow m_retryNextFlow = new RetryNextFlow();

	public GameObject HomeButton
	{
		get
		{
			return m_HomeButton;
		}
	}

	public GameObject RestartButton
	{
		get
		{
			return m_RestartButton;
		}
	}

	private OkCancelPopup ConfirmationPopup
	{
		get
		{
			return PopupManager.Get().OkCancelPopup;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		UIEventListener.Get(m_HelpButton).onClick += new UIEventListener.VoidDelegate(OnHelpClicked);
		UIEventListener.Get(m_HomeButton).onClick += new UIEventListener.VoidDelegate(OnHomeClicked);
		UIEventListener.Get(m_RestartButton).onClick += new UIEventListener.VoidDelegate(OnRestartClicked);
		// These buttons are optional references, and when they are assigned Awake always hides
		// them.
		if (m_KillAllEnemiesButton != null)
		{
			m_KillAllEnemiesButton.SetActive(false);
		}
		if (m_DefeatButton != null)
		{
			m_DefeatButton.SetActive(false);
		}
		if (m_ToggleTargetingButton != null)
		{
			m_ToggleTargetingButton.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		m_retryNextFlow.DeInit();
	}

	public void PauseGame()
	{
		PauseGame(false);
	}

	protected override void OnHidden()
	{
		// Closes the confirmation popup if it is still open, so it does not stay on screen after
		// this menu is hidden.
		if (ConfirmationPopup.gameObject.activeInHierarchy)
		{
			ConfirmationPopup.Deactivate();
		}
	}

	private bool CurrentMissionTypeIsPauseable()
	{
		return MissionLoader.CurrentMission.MissionType != GameData.EMissionType.PVP;
	}

	private void PauseGame(bool a_Force)
	{
		if (CurrentMissionTypeIsPauseable() || a_Force)
		{
			PauseManager.Pause();
		}
	}

	private void UnpauseGame(bool a_Force = false)
	{
		if (CurrentMissionTypeIsPauseable() || a_Force)
		{
			PauseManager.Unpause();
		}
	}

	public override void BackPressed()
	{
		UnpauseGame();
		base.OwnerMenu.GoToPreviousScreen();
	}

	private void OnHelpClicked(GameObject a_GameObject)
	{
		base.OwnerMenu.GoToScreen<HelpScreen>();
	}

	private void OnRestartClicked(GameObject a_Button)
	{
		// Confirming runs EndMissionAndRestart; the cancel callback is null.
		ConfirmationPopup.ActivateWithTitle(m_ConfirmationTitleLabel, m_ConfirmationRetryMessageLabel, m_ConfirmationOkLabel, m_ConfirmationCancelLabel, EndMissionAndRestart, null, true);
	}

	private void OnHomeClicked(GameObject a_Button)
	{
		ConfirmationPopup.ActivateWithTitle(m_ConfirmationTitleLabel, m_ConfirmationHQMessageLabel, m_ConfirmationOkLabel, m_ConfirmationCancelLabel, EndMissionAndOpenHQ, null, true);
	}

	/// <summary>
	/// Only a non-pauseable mission is paused here, by force, so it stays halted while the quit
	/// query is pending. The callback then force-unpauses whatever the mission type.
	/// </summary>
	private void EndMission(Action a_OnMissionEnded)
	{
		if (!CurrentMissionTypeIsPauseable())
		{
			PauseGame(true);
		}
		PopupManager.Get().ShowWaitingScreen();
		SendFailMissionQuery(delegate
		{
			PopupManager.Get().HideWaitingScreen();
			UnpauseGame(true);
			InGameMenu inGameMenu = (InGameMenu)base.OwnerMenu;
			Squad squad = Mission.CurrentMission.Squad;
			// The score screen flow is turned off and a_OnMissionEnded is subscribed before
			// ForceGameOver, so the handler is already in place if that call raises OnGameEnd.
			inGameMenu.DisableScoreScreenFlow(squad);
			squad.OnGameEnd += a_OnMissionEnded;
			squad.ForceGameOver(true);
		});
	}

	private void EndMissionAndRestart()
	{
		EndMission(OpenMissionScreen);
	}

	private void OpenMissionScreen()
	{
		m_retryNextFlow.Init(base.OwnerMenu);
		m_retryNextFlow.OpenMissionScreen(MissionLoader.CurrentMission, false);
	}

	private void EndMissionAndOpenHQ()
	{
		EndMission(LoadHQ);
	}

	private void LoadHQ()
	{
		LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
	}

	private void SendFailMissionQuery(Action<MissionCompletedResult> a_Callback)
	{
		Player.Get().MissionQuit(MissionLoader.CurrentMission, a_Callback);
	}
}
