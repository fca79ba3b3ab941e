/// <summary>
/// Wraps a boss-event stage as a playable mission, holding the event, the stage number and an
/// optional ally. It has no mission definition, so Definition is null, and it always reports one
/// route mission index. Its mission ID is the stage number plus m_EventMissionStartID, so stage 3
/// reports 2003. Load opens the scene mapped to the event's route ID in the boss-event phase.
/// </summary>
public class EventPlayableMission : PlayableMission
{
    public const int m_EventMissionStartID = 2000;

    private readonly int m_BossEventStage;
    private readonly GameData.BossEvent m_BossEvent;
    private readonly Ally m_Ally;

    public GameData.BossEvent BossEvent
    {
        get { return m_BossEvent; }
    }

    public GameData.BossEventStage BossEventStage
    {
        // This is not cached; each read calls GetEventStage with the stored stage number.
        get { return m_BossEvent.GetEventStage(m_BossEventStage); }
    }

    public Ally Ally
    {
        get { return m_Ally; }
    }

    public override int MissionID
    {
        get
        {
            return m_BossEventStage + m_EventMissionStartID;
        }
    }

    public override int RouteMissionIndexes
    {
        get
        {
            return 1;
        }
    }

    public override GameData.MissionDefinition Definition
    {
        get
        {
            // Code that reads Definition must handle null for event missions.
            return null;
        }
    }

    public EventPlayableMission(GameData.BossEvent a_Event, int a_EventStage, AvailableUnit[] a_SquadUnits, Ally a_Ally, GameData.SpecialEvent a_SpecialEvent)
        : base(GameData.EMissionType.BOSSEVENT, a_SquadUnits, a_SpecialEvent)
    {
        m_BossEvent = a_Event;
        m_BossEventStage = a_EventStage;
        m_Ally = a_Ally;
    }

    public override void Load()
    {
        LoadLevelUtil.LoadLevel(MainSceneName(), string.Empty, LoadLevelUtil.EGamePhase.BossEvent, LoadingScreen.ETipsType.Event);
    }

    private string MainSceneName()
    {
        string outSceneName;
        GameData.GetSceneNameForRouteID(m_BossEvent.m_RouteID, out outSceneName);
        return outSceneName;
    }
}
