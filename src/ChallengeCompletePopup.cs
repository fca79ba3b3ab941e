/*
 * Fills an OK/cancel popup with a challenge's reward icon, reward amount and localised goal text.
 * It has two modes: a just-completed challenge, where the first action goes to the challenges
 * screen, and a claimed challenge, where that same action only runs the caller's OK callback.
 */
using System;
using UnityEngine;

public class ChallengeCompletePopup : OkCancelPopup
{
	[SerializeField]
	UISprite			m_RewardIcon = null;
	[SerializeField]
	UILabel				m_RewardAmount = null;

	public void ActivateForCompletedChallenge(ChallengeProgress a_Challenge, Action a_OnOk, Action<ChallengeProgress> a_OnGoToChallengesScreen)
	{
		ActivateForChallenge(a_Challenge, a_OnOk, a_OnGoToChallengesScreen, true);
	}

	public void ActivateForClaimedChallenge(ChallengeProgress a_Challenge, Action a_OnOk)
	{
		// Passes null for the second action and puts the caller's OK into the go-to-challenges
		// slot, so that slot's button is the one that finishes the popup.
		ActivateForChallenge(a_Challenge, null, (ChallengeProgress challenge) => {Utils.SafeCall(a_OnOk);}, false);
	}

	private void ActivateForChallenge(ChallengeProgress a_Challenge, Action a_OnOk, Action<ChallengeProgress> a_OnGoToChallengesScreen, bool a_MustBeCompleted)
	{
		if (m_RewardIcon != null)
		{
			m_RewardIcon.spriteName = a_Challenge.m_Definition.m_Icon;
		}

		if (m_RewardAmount != null)
		{
			int rewardAmount = a_Challenge.m_Definition.m_RewardAmount;
			// The amount label only shows for rewards above one, so a single reward shows just the
			// icon.
			m_RewardAmount.gameObject.SetActive(rewardAmount > 1);
			m_RewardAmount.localize.ReplacekeyWithString("Replace_Value", rewardAmount.ToString("N0"));
		}

		GameData.ChallengeDefinition def = a_Challenge.m_Definition;
		Activate(def.m_LocalisedLabel, string.Empty, string.Empty,
					() => Utils.SafeCall(a_OnGoToChallengesScreen, a_Challenge),
					a_OnOk);

		// Runs after Activate so it patches the message label Activate has just set; N0 adds group
		// separators, e.g. 5000 becomes 5,000 in an English culture.
		GetMessageLabelText().ReplacekeyWithString("Replace_ChallengeGoal", def.m_Goal.ToString("N0"));
	}
}
