/*
 * Ends PVP raids after a real-time limit, but only once the tutorial is done and the server isn't
 * local. Start sets the end time and Update checks it every frame. On expiry the game pauses and
 * shows a popup, then forces game over and opens the mission screen. A positive end time means the
 * limit is active, and -1 turns it off, which also happens when the squad's game ends.
 */
using UnityEngine;

public class MissionTimer : MonoBehaviour
{
	[SerializeField] private Squad m_Squad;
	[SerializeField] private InGameMenu m_InGameMenu;
	[SerializeField] private string m_ForcedEndLabel;
	[SerializeField] private string m_ForcedEndTitle;
	
	private float m_EndTime;

	bool m_ForcedEndReached;

	private void Awake()
	{
		m_Squad.OnGameEnd += DisableTimeLimit;
	}

	private void Start()
	{
		if (MissionShouldUseTimeLimit())
		{
			m_EndTime = VGTime.realtimeSinceStartup + GameData.GameValues.RaidTimeout;
			m_ForcedEndReached = false;
		}
		else
		{
			DisableTimeLimit();
		}
	}

	private bool MissionShouldUseTimeLimit()
	{
		return MissionLoader.CurrentMission.MissionType == GameData.EMissionType.PVP &&
			   TutorialUtils.IsTutorialCompleted() &&
			   !ServerAPI.Get().IsLocalServer();
	}
	
	private bool IsTimeLimited()
	{
		return m_EndTime > 0;
	}
	
	private void DisableTimeLimit()
	{
		m_EndTime = -1;
	}
	
	private bool HasTimeExpired()
	{
		return VGTime.realtimeSinceStartup > m_EndTime;
	}

	private void Update()
	{
		if (!m_ForcedEndReached && IsTimeLimited() && HasTimeExpired())
		{
			// Set before the popup opens so that expiry is handled only once.
			m_ForcedEndReached = true;
			OnForcedEnd();
		}
	}
	
	private void OnForcedEnd()
	{
		PauseManager.Pause();
		m_InGameMenu.HideOverlayScreens();
		PopupManager.Get().OkPopup.ActivateWithTitle(m_ForcedEndTitle, m_ForcedEndLabel, "Button_OK",
													 delegate
		                                            {
														 PauseManager.Unpause();
														 EndMission();
		                                             });
	}
	
	private void EndMission()
	{
		m_InGameMenu.DisableScoreScreenFlow(m_Squad);
		// Subscribed before forcing game over, so the mission screen opens when the squad raises
		// OnGameEnd.
		m_Squad.OnGameEnd += OpenMissionScreen;
		m_Squad.ForceGameOver(true);
	}

	private void OpenMissionScreen()
	{
		RetryNextFlow flow = new RetryNextFlow();
		flow.Init(m_InGameMenu);
		flow.OpenMissionScreen(MissionLoader.CurrentMission, false);
	}
}
