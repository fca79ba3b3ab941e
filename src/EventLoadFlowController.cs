/*
 * Supplies the boss-event values for a mission load flow. Energy cost is the required energy of
 * the selected stage, the mission type is always BOSSEVENT, and the loading screen uses event
 * tips. StartMission asks the player object to start the boss event with the stage, the special
 * event ID and the ally's user ID, or "0" when there is no ally. On success the newly completed
 * challenges are queued on the player, then an EventPlayableMission is built and loaded. On
 * failure the optional error handler runs and the loading screen is hidden.
 */
using System.Collections.Generic;

public class EventLoadFlowController : MissionLoadFlowControllerBase
{
    private readonly AvailableUnit[] m_SelectedSquad;

    private readonly GameData.BossEvent m_SelectedBossEvent;

    private readonly int m_SelectedBossStage;

    private readonly Ally m_Ally;

    /// <summary>
    /// May be null; when it is, a start error only hides the loading screen.
    /// </summary>
    private System.Action<ServerAPI.EErrorCode> m_ErrorHandler;

    public EventLoadFlowController(EnergyPopup a_EnergyPopup, OkCancelPopup a_EnergyCostIncreasedPopup, OkCancelPopup a_ArsenalWarningPopup, AvailableUnit[] a_SelectedSquad, Ally a_Ally, GameData.BossEvent a_SelectedBossEvent, int a_SelectedBossStage, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, System.Action<ServerAPI.EErrorCode> a_ErrorHandler, AnalyticsPurchaseFunnel a_PurchaseFunnel)
        : base(a_EnergyPopup, a_EnergyCostIncreasedPopup, a_ArsenalWarningPopup, a_BaseUpdateProvider, a_PurchaseFunnel)
    {
        m_SelectedSquad = a_SelectedSquad;
        m_Ally = a_Ally;
        m_SelectedBossEvent = a_SelectedBossEvent;
        m_SelectedBossStage = a_SelectedBossStage;
        m_ErrorHandler = a_ErrorHandler;
    }

    protected override int GetDefaultMissionEnergyCost()
    {
        // The stage is looked up on each call, so the cost follows whatever GetEventStage returns
        // for the stored stage number.
        return m_SelectedBossEvent.GetEventStage(m_SelectedBossStage).m_RequiredEnergy;
    }

    protected override GameData.EMissionType GetMissionType()
    {
        return GameData.EMissionType.BOSSEVENT;
    }

    protected override LoadingScreen.ETipsType GetLoadingScreenTipsType()
    {
        return LoadingScreen.ETipsType.Event;
    }

    protected override void StartMission()
    {
        Player.Get().StartBossEvent(m_SelectedBossStage, GetSpecialEventID(), (m_Ally != null) ? m_Ally.UserID : "0", OnDataReady, OnMissionStartError);
    }

    private void OnMissionStartError(ServerAPI.EErrorCode a_ErrorCode)
    {
        if (m_ErrorHandler != null)
        {
            // The caller's handler gets the error code before the loading screen is hidden.
            m_ErrorHandler(a_ErrorCode);
        }

        LoadingScreen.Hide();
    }

    private void OnDataReady(List<ChallengeProgress> a_NewlyCompletedChallenges)
    {
        // Challenges are handed to the player before the mission is created and loaded.
        Player.Get().AddPendingNewlyCompletedChallenges(a_NewlyCompletedChallenges);

        LoadMission(new EventPlayableMission(m_SelectedBossEvent, m_SelectedBossStage, m_SelectedSquad, m_Ally, m_SpecialEvent));
    }
}
