/// <summary>
/// Starts the missions of the tutorial: 0 is the core-game tutorial mission, 1 the first campaign
/// mission and 2 the first raid, on the tutorial's own opponent.
/// </summary>
public static class TutorialMissionStarter
{
	public static void StartTutorialMission(int a_Index)
	{
		AvailableUnit[] squad = GetSquadUnits();
		// An index other than 0, 1 or 2 loads nothing.
		switch (a_Index)
		{
			case 0:
				MissionLoader.LoadMission(new CampaignPlayableMission(FindFirstMission(GameData.EMissionType.TUTORIAL), squad, null));
				break;
			case 1:
				MissionLoader.LoadMission(new CampaignPlayableMission(FindFirstMission(GameData.EMissionType.CAMPAIGN), squad, null));
				break;
			case 2:
				PlayerData opponentData = TutorialUtils.GetTutorialPVPOpponentPlayerData();
				// The opponent gets id 0 and a dummy squad, and its name is localised from the
				// tutorial data.
				Opponent opponent = new Opponent(0, Localization.Localize(opponentData.m_Name), opponentData.m_Rank,
					opponentData.m_Trophies, opponentData.m_Credits, PackedRaidSquad.CreateDummySquad());
				MissionLoader.LoadMission(new PVPPlayableMission(opponent, opponentData,
					ServerAPIUtils.CreateDistrictGeneratorDataFromPlayerData(opponentData), squad, null));
				break;
		}
	}

	private static GameData.MissionDefinition FindFirstMission(GameData.EMissionType a_Type)
	{
		// List.Find returns the first mission of that type in MissionDescriptions order, or null
		// when there is none.
		return GameData.MissionDescriptions.Find(a_Mission => a_Mission.MissionType == a_Type);
	}

	private static AvailableUnit[] GetSquadUnits()
	{
		AvailableUnit[] squad = new AvailableUnit[BaseEditorFunctions.NumSquadSlots];
		for (int i = 0; i < squad.Length; i++)
		{
			// Squad index i reads the player's unit in the slot that GetUnitSlotForSquadIndex maps
			// it to.
			squad[i] = Player.Get().Data.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(i)];
		}
		return squad;
	}
}
