/// <summary>
/// A raid on another player's base, built from the opponent's base and credits that the server
/// returned when the raid started.
/// </summary>
public class PVPPlayableMission : PlayableMission
{
	/// <summary>
	/// Above the first chapter's ids, so raid enemies are not scaled like early campaign missions.
	/// </summary>
	private const int s_PVPMissionID = 1000;

	private readonly PlayerData		m_OpponentPlayerData;
	private readonly RaidDistricts	m_RaidDistricts;
	private readonly Opponent		m_Opponent;

	public PVPPlayableMission(Opponent a_Opponent, PlayerData a_OpponentPlayerData, RaidDistricts a_RaidDistricts, AvailableUnit[] a_SquadUnits, GameData.SpecialEvent a_SpecialEvent)
		: base(GameData.EMissionType.PVP, a_SquadUnits, a_SpecialEvent)
	{
		m_Opponent				= a_Opponent;
		m_OpponentPlayerData	= a_OpponentPlayerData;
		m_RaidDistricts			= a_RaidDistricts;
	}

	public PlayerData OpponentPlayerData { get { return m_OpponentPlayerData; } }

	public RaidDistricts RaidDistricts { get { return m_RaidDistricts; } }

	public int OpponentRank { get { return m_Opponent.Rank; } }

	public string OpponentUserId { get { return m_Opponent.UserID; } }

	public string OpponentUserName { get { return m_Opponent.UserName; } }

	public override int MissionID { get { return s_PVPMissionID; } }

	public override int RouteMissionIndexes { get { return 1; } }

	public override GameData.MissionDefinition Definition { get { return null; } }

	/// <summary>
	/// The opponent's base with the raid scene on top.
	/// </summary>
	public override void Load()
	{
		LoadLevelUtil.LoadLevel(LoadLevelUtil.PlayerBaseSceneName, LoadLevelUtil.BaseAttackSceneName, LoadLevelUtil.EGamePhase.PvP, LoadingScreen.ETipsType.PvP);
	}
}
