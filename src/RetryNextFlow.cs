/// <summary>
/// From the in-game menu, opens the briefing to play a mission again or to play the next one:
/// the mission screen for campaign and raids, the event briefing for boss events.
/// </summary>
public class RetryNextFlow
{
	private MenuBase m_Menu;

	public void Init(MenuBase a_Menu)
	{
		m_Menu = a_Menu;
	}

	public void DeInit()
	{
		m_Menu = null;
	}

	/// <summary>
	/// False when there is no menu, no unlocked next mission to go to, or no running boss event.
	/// </summary>
	public bool OpenMissionScreen(PlayableMission a_CompletedMission, bool a_Next)
	{
		if (m_Menu == null || a_CompletedMission == null)
		{
			return false;
		}

		switch (a_CompletedMission.MissionType)
		{
			case GameData.EMissionType.BOSSEVENT:
				// The event may have ended during the mission; its briefing needs a running event.
				if (GameData.GetActiveBossEvent(Player.Get().NowUTC) == null)
				{
					return false;
				}
				m_Menu.GoToScreen<EventBriefingScreen>();
				return true;

			case GameData.EMissionType.PVP:
				MissionScreen raidScreen = m_Menu.GetScreen<MissionScreen>();
				raidScreen.SetScreenMode(MissionScreen.EScreenMode.PVP);
				m_Menu.GoToScreen(raidScreen);
				return true;

			default:
				GameData.MissionDefinition mission = a_CompletedMission.Definition;
				if (a_Next && (!GameData.FindMissionForID(mission.MissionID + 1, out mission) || !Player.Get().IsCampaignMissionUnlocked(mission)))
				{
					return false;
				}
				MissionScreen missionScreen = m_Menu.GetScreen<MissionScreen>();
				missionScreen.SetScreenMode(MissionScreen.EScreenMode.Campaign);
				missionScreen.SetMission(mission);
				m_Menu.GoToScreen(missionScreen);
				return true;
		}
	}
}
