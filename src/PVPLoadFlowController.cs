/*
 * Starts a raid on a chosen opponent. The overrides give the base flow the PVP mission type, its
 * energy cost and the PvP loading tips. StartMission asks the player to begin the attack on the
 * stored opponent. On success, the returned opponent data and districts, the stored squad and the
 * base's special event become a PVPPlayableMission that is loaded.
 */
using System;

/// <summary>
/// Starts a raid on the chosen opponent. Its energy cost is the PVP mission type's; when the
/// opponent can no longer be raided a new one is fetched.
/// </summary>
public class PVPLoadFlowController : MissionLoadFlowControllerBase
{
	private readonly Opponent			m_Opponent;
	private readonly AvailableUnit[]	m_SelectedSquad;
	private readonly Action				m_ForcedRefreshOpponent;

	public PVPLoadFlowController(EnergyPopup a_EnergyPopup, OkCancelPopup a_EnergyCostIncreasedPopup, OkCancelPopup a_ArsenalWarningPopup, Opponent a_Opponent, AvailableUnit[] a_SelectedSquad, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, Action a_ForcedRefreshOpponent, AnalyticsPurchaseFunnel a_PurchaseFunnel)
		: base(a_EnergyPopup, a_EnergyCostIncreasedPopup, a_ArsenalWarningPopup, a_BaseUpdateProvider, a_PurchaseFunnel)
	{
		m_Opponent				= a_Opponent;
		m_SelectedSquad			= a_SelectedSquad;
		m_ForcedRefreshOpponent	= a_ForcedRefreshOpponent;
	}

	protected override int GetDefaultMissionEnergyCost()
	{
		return GameData.GetMissionType(GameData.EMissionType.PVP).m_EnergyCost;
	}

	protected override GameData.EMissionType GetMissionType()
	{
		return GameData.EMissionType.PVP;
	}

	protected override LoadingScreen.ETipsType GetLoadingScreenTipsType()
	{
		return LoadingScreen.ETipsType.PvP;
	}

	protected override void StartMission()
	{
		Player.Get().StartPVPAttack(m_Opponent, GetSpecialEventID(), OnDataReady, OnStartError);
	}

	private void OnDataReady(PlayerData a_OpponentPlayerData, RaidDistricts a_RaidDistricts)
	{
		LoadMission(new PVPPlayableMission(m_Opponent, a_OpponentPlayerData, a_RaidDistricts, m_SelectedSquad, m_SpecialEvent));
	}

	private void OnStartError(ServerAPI.EErrorCode a_ErrorCode)
	{
		// The loading screen is hidden on every start error, so the player returns to the screen
		// they started from.
		LoadingScreen.Hide();
		// Only an invalid opponent asks the owner for a new one through the refresh callback;
		// other errors do nothing more.
		if (a_ErrorCode == ServerAPI.EErrorCode.InvalidOpponent)
		{
			Utils.SafeCall(m_ForcedRefreshOpponent);
		}
	}
}
