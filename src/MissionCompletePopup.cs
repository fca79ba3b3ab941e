/*
 * Campaign victory popup. It writes the coin reward into the amount label when the reward is
 * coins, activates the base popup with the campaign title and an empty message, then replaces the
 * map-name placeholder with the mission's localised map name.
 */
using UnityEngine;

public class MissionCompletePopup : OkCancelPopup
{
	[SerializeField]
	private UILabel m_RewardAmount = null;

	[SerializeField]
	private string m_CampaignLabel = "Label_CampaignVictory";

	[SerializeField]
	private string m_CampaignReplaceName = "Replace_MissionMapName";

	public void Activate(PlayableMission a_Mission, ItemContent a_Reward, System.Action a_OnClosed)
	{
		if(m_RewardAmount != null)
		{
			ItemContent_Coins coinsReward = a_Reward as ItemContent_Coins;
			if(coinsReward != null)
			{
				// Non-coin rewards leave the label untouched. "N0" adds group separators and no
				// decimals, so 12500 becomes "12,500" under an English culture.
				m_RewardAmount.localize.ReplacekeyWithString("Replace_Value", coinsReward.Amount.ToString("N0"));
			}
		}

		Activate(m_CampaignLabel, string.Empty, a_OnClosed);
		// Runs after the base Activate, so the replacement is applied to the message label that
		// call has just set up.
		GetMessageLabelText().ReplacekeyWithKey(m_CampaignReplaceName, a_Mission.Definition.LocalisedMapName);
	}
}
