/// <summary>
/// A mission that can be started: its type, the squad the player takes, the special event active
/// when it started, and how its scenes load.
/// </summary>
public abstract class PlayableMission
{
	private readonly GameData.EMissionType	m_MissionType;
	private readonly AvailableUnit[]		m_SquadUnits;
	private readonly GameData.SpecialEvent	m_SpecialEvent;

	protected PlayableMission(GameData.EMissionType a_MissionType, AvailableUnit[] a_SquadUnits, GameData.SpecialEvent a_SpecialEvent)
	{
		m_MissionType	= a_MissionType;
		m_SquadUnits	= a_SquadUnits;
		m_SpecialEvent	= a_SpecialEvent;
	}

	public GameData.EMissionType MissionType { get { return m_MissionType; } }

	public AvailableUnit[] SquadUnits { get { return m_SquadUnits; } }

	public GameData.SpecialEvent SpecialEvent { get { return m_SpecialEvent; } }

	public abstract int MissionID { get; }

	public abstract int RouteMissionIndexes { get; }

	/// <summary>
	/// Null for missions that have no campaign definition.
	/// </summary>
	public abstract GameData.MissionDefinition Definition { get; }

	public abstract void Load();
}
