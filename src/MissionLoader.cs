/*
 * Holds the mission being played for other code to read; LoadMission stores it before calling
 * Load, so anything Load triggers already sees it.
 */
using UnityEngine;

public static class MissionLoader
{
	private static PlayableMission m_CurrentMission = null;
	public static PlayableMission CurrentMission
	{
		get
		{
			return m_CurrentMission;
		}
	}
	
	public static void ResetState()
	{
		m_CurrentMission = null;
	}
	
	public static void LoadMission(PlayableMission a_Mission)
	{
		m_CurrentMission = a_Mission;
		m_CurrentMission.Load();
	}
}
