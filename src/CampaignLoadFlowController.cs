
/// <summary>
/// Supplies the campaign-specific values for a mission load flow. Energy cost and mission type come
/// from the type data of the selected mission, and the loading screen uses campaign tips.
/// StartMission asks the player object to begin a campaign attack with the cached mission ID and
/// the special event ID. On success OnDataReady builds a CampaignPlayableMission from the stored
/// mission, squad and special event and passes it to LoadMission. On failure the callback only
/// hides the loading screen.
/// </summary>
public class CampaignLoadFlowController : MissionLoadFlowControllerBase
{
    private readonly AvailableUnit[] m_SelectedSquad;

    private readonly GameData.MissionDefinition m_SelectedMission;

    private readonly int m_MissionId;

    public CampaignLoadFlowController(EnergyPopup a_EnergyPopup, OkCancelPopup a_EnergyCostIncreasedPopup, OkCancelPopup a_ArsenalWarningPopup, AvailableUnit[] a_SelectedSquad, GameData.MissionDefinition a_SelectedMission, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, AnalyticsPurchaseFunnel a_PurchaseFunnel)
        : base(a_EnergyPopup, a_EnergyCostIncreasedPopup, a_ArsenalWarningPopup, a_BaseUpdateProvider, a_PurchaseFunnel)
    {
        m_SelectedSquad = a_SelectedSquad;
        m_SelectedMission = a_SelectedMission;
        // The ID is cached at construction, so a_SelectedMission must be non-null here;
        // StartMission sends only this ID, while OnDataReady passes on the whole definition.
        m_MissionId = m_SelectedMission.MissionID;
    }

    protected override int GetDefaultMissionEnergyCost()
    {
        GameData.MissionType missionType = GameData.GetMissionType(m_SelectedMission);
        return missionType.m_EnergyCost;
    }

    protected override GameData.EMissionType GetMissionType()
    {
        GameData.MissionType missionType = GameData.GetMissionType(m_SelectedMission);
        return missionType.m_Type;
    }

    protected override LoadingScreen.ETipsType GetLoadingScreenTipsType()
    {
        return LoadingScreen.ETipsType.Campaign;
    }

    protected override void StartMission()
    {
        Player.Get().StartCampaignAttack(m_MissionId, GetSpecialEventID(), OnDataReady, delegate
        {
            LoadingScreen.Hide();
        });
    }

    private void OnDataReady()
    {
        LoadMission(new CampaignPlayableMission(m_SelectedMission, m_SelectedSquad, m_SpecialEvent));
    }
}
