/*
 * Drives one challenge row: its name, reward, progress label and bar, and claim button, with
 * progress animated from last-seen to current values. ChallengeProgress keeps a snapshot
 * (PreviousStatus, m_PreviousCompleted) of what was last displayed. Initialise and OnShow first
 * repair that snapshot and draw it; if the current values differ, a coroutine animates the bar and
 * label. The coroutine then fires start/stop callbacks, switches the status-dependent objects and
 * stores current as previous. Claim clicks go to the owner through a callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class ChallengeInfo : MonoBehaviour
{
	[SerializeField]
	UILabel				m_ChallengeName		= null;
	[SerializeField]
	UILabel				m_ProgressLabel		= null;
	[SerializeField]
	UIFilledSprite		m_ProgressBar		= null;	
	[SerializeField]
	UISprite[]			m_RewardImage		= null;
	[SerializeField]
	UILabel				m_RewardAmount		= null;

	[SerializeField]
	GameObject			m_ClaimButton		= null;

	[SerializeField]
	Animation			m_NewlyCompletedAnimation	= null;

	[SerializeField]
	GameObject			m_ShowWhenCompleted		= null;
	[SerializeField]
	GameObject			m_ShowWhenNotCompleted	= null;
	[SerializeField]
	GameObject			m_ShowWhenClaimed		= null;

	/// <summary>
	/// Both in seconds: the wait before the fill starts, then the length of the fill itself.
	/// </summary>
	[SerializeField]
	float				m_AnimationStartDelay		= 0.5f;
	[SerializeField]
	float				m_AnimationDuration			= 1.5f;
	/// <summary>
	/// Localisation key put on the claim button's label once the challenge is claimed.
	/// </summary>
	[SerializeField]
	string				m_ClaimedButtonLabel		= "Label_Claimed";

	/// <summary>
	/// Stays null until Initialise; almost every method dereferences it, so Initialise must come
	/// first.
	/// </summary>
	ChallengeProgress		m_Challenge = null;

	Action<ChallengeInfo>	m_OnClaimReward = null;
	Action					m_OnAnimationStarted = null;
	Action					m_OnAnimationStopped = null;

	public ChallengeProgress	Challenge					{ get { return m_Challenge; } }

	/// <summary>
	/// Draws the snapshot rather than the current state, so a later OnShow can animate the change
	/// from what the player last saw.
	/// </summary>
	public void Initialise(ChallengeProgress a_Challenge, Action<ChallengeInfo> a_OnClaimReward, Action a_OnAnimationStarted, Action a_OnAnimationStopped)
	{
		m_OnClaimReward = a_OnClaimReward;
		m_OnAnimationStarted = a_OnAnimationStarted;
		m_OnAnimationStopped = a_OnAnimationStopped;

		m_Challenge = a_Challenge;
		FixPreviousStatusForDisplay();

		GameData.ChallengeDefinition def = m_Challenge.m_Definition;

		if (m_ChallengeName != null)
		{
			m_ChallengeName.localize.key = def.m_LocalisedLabel;
			m_ChallengeName.localize.ReplacekeyWithString("Replace_ChallengeGoal", def.m_Goal.ToString("N0"));
		}

		if (m_RewardImage != null)
		{
			foreach (UISprite rewardImage in m_RewardImage)
			{
				if (rewardImage != null)
				{
					rewardImage.spriteName = def.m_Icon;
					rewardImage.MakePixelPerfect();
				}
			}
		}

		if (m_RewardAmount != null)
		{
			m_RewardAmount.gameObject.SetActive(def.m_RewardAmount > 1);
			m_RewardAmount.localize.ReplacekeyWithString("Replace_Value", def.m_RewardAmount.ToString("N0"));
		}

		if (m_ProgressLabel != null)
		{
			m_ProgressLabel.localize.ReplacekeyWithString("Replace_ChallengeGoal", def.m_Goal.ToString("N0"));
		}

		if (m_ClaimButton != null)
		{
			UIEventListener.Get(m_ClaimButton).onClick += OnClaimClicked;
		}

		SetProgressUIValuesBasedOnPreviousProgress();
		UpdateUIBasedOnStatus(m_Challenge.PreviousStatus);
	}

	/// <summary>
	/// A repaired snapshot is redrawn with no animation. Otherwise the row animates only when the
	/// displayed count or the status has changed since it was last shown.
	/// </summary>
	public void OnShow()
	{
		if (FixPreviousStatusForDisplay())
		{
			SetProgressUIValuesBasedOnPreviousProgress();
		}
		else
		{
			EChallengeStatus challengeStatus = m_Challenge.Status;
			int completion = GetChallengeCompletionForDisplay(challengeStatus);

			if (completion != m_Challenge.m_PreviousCompleted || challengeStatus != m_Challenge.PreviousStatus)
			{
				StartCoroutine(AnimateProgress(m_Challenge.m_PreviousCompleted));
			}
		}
	}

	public void OnHide()
	{
	}

	void SetProgressLabelText(int a_Completed)
	{
		if (m_ProgressLabel != null)
		{
			m_ProgressLabel.localize.ReplacekeyWithString("Replace_ChallengeProgress", a_Completed.ToString("N0"));
		}
	}

	/// <summary>
	/// Returns true when it rewrites the snapshot. Claimed challenges, and ones that went back to
	/// NotCompleted, get current copied to previous so nothing animates. A stored count above what
	/// would now display is lowered to it; e.g. previous 7, current 3 of goal 10, NotCompleted
	/// gives 3.
	/// </summary>
	bool FixPreviousStatusForDisplay()
	{
		bool fixed_previous_progress = false;

		EChallengeStatus previousStatus = m_Challenge.PreviousStatus;
		EChallengeStatus status = m_Challenge.Status;

		if (status == EChallengeStatus.Claimed ||
			(previousStatus != EChallengeStatus.NotCompleted && status == EChallengeStatus.NotCompleted))
		{
			m_Challenge.SetCurrentAsPrevious();
			fixed_previous_progress = true;
		}

		int existingChallengeCompletion = GetChallengeCompletionForDisplay(status);

		if (m_Challenge.m_PreviousCompleted > existingChallengeCompletion)
		{
			m_Challenge.SetCurrentAsPrevious();
			m_Challenge.m_PreviousCompleted = existingChallengeCompletion;
			fixed_previous_progress = true;
		}

		return fixed_previous_progress;
	}

	/// <summary>
	/// For other statuses it returns the raw current count, which the label shows unclamped, even
	/// past the goal.
	/// </summary>
	int GetChallengeCompletionForDisplay(EChallengeStatus a_ChallengeStatus)
	{
		int completed = m_Challenge.m_CurrentCompleted;
		if (a_ChallengeStatus == EChallengeStatus.Completed || a_ChallengeStatus == EChallengeStatus.Claimed)
		{
			// I want a completed but not claimed challenge to show as 100% when the player visits Home.
			completed = m_Challenge.m_Definition.m_Goal;
		}
		return completed;
	}

	/// <summary>
	/// Claimed shows in the claimed colour on the name and amount. The bar fraction is clamped to
	/// 0..1, e.g. 3 of 10 fills 0.3 and 12 of 10 fills 1.
	/// </summary>
	void SetProgressUIValuesBasedOnPreviousProgress()
	{
		EChallengeStatus previousStatus = m_Challenge.PreviousStatus;

		if (m_ChallengeName != null)
		{
			UICommon.UpdateColor(m_ChallengeName, ElementStyle.ChallengeRewardClaimedColor, previousStatus == EChallengeStatus.Claimed);
		}
		if (m_RewardAmount != null)
		{
			UICommon.UpdateColor(m_RewardAmount, ElementStyle.ChallengeRewardClaimedColor, previousStatus == EChallengeStatus.Claimed);
		}

		SetProgressLabelText(m_Challenge.m_PreviousCompleted);

		if (m_ProgressBar != null)
		{
			m_ProgressBar.fillAmount = Mathf.Clamp01((float)m_Challenge.m_PreviousCompleted / (float)m_Challenge.m_Definition.m_Goal);
		}
	}

	/// <summary>
	/// The claim button shows for Completed and Claimed, but is enabled only while a reward is
	/// unclaimed. For each of the three statuses only its matching object is active.
	/// </summary>
	void UpdateUIBasedOnStatus(EChallengeStatus a_ChallengeStatus)
	{
		if (m_ClaimButton != null)
		{
			m_ClaimButton.SetActive(a_ChallengeStatus == EChallengeStatus.Completed ||
									a_ChallengeStatus == EChallengeStatus.Claimed);

			UICommon.SetButtonEnabled(m_ClaimButton, m_Challenge.HasUnclaimedReward);

			if (a_ChallengeStatus == EChallengeStatus.Claimed)
			{
				Button3D buttonToChange = m_ClaimButton.GetComponent<Button3D>();
				if (buttonToChange != null && buttonToChange.Label != null)
				{
					buttonToChange.Label.localize.key = m_ClaimedButtonLabel;
				}
			}
		}

		if (m_ShowWhenCompleted != null)
		{
			m_ShowWhenCompleted.SetActive(a_ChallengeStatus == EChallengeStatus.Completed);
		}
		if (m_ShowWhenNotCompleted != null)
		{
			m_ShowWhenNotCompleted.SetActive(a_ChallengeStatus == EChallengeStatus.NotCompleted);
		}
		if (m_ShowWhenClaimed != null)
		{
			m_ShowWhenClaimed.SetActive(a_ChallengeStatus == EChallengeStatus.Claimed);
		}
	}

	/// <summary>
	/// Status is read after the start delay, so the end state matches status at that moment. The
	/// fill runs on scaled frame time.
	/// </summary>
	IEnumerator AnimateProgress(int a_PreviousProgress)
	{
		SetProgressUIValuesBasedOnPreviousProgress();
		yield return new WaitForSeconds(m_AnimationStartDelay);

		Utils.SafeCall(m_OnAnimationStarted);

		GameData.ChallengeDefinition def = m_Challenge.m_Definition;
		int challengeGoal = def.m_Goal;
		EChallengeStatus challengeStatus = m_Challenge.Status;

		int currentCompletedForDisplay = GetChallengeCompletionForDisplay(challengeStatus);

		// lerp the progress between the base and target progress values
		float baseProgress = Mathf.Clamp01((float)a_PreviousProgress / (float)challengeGoal);
		float targetProgress = Mathf.Clamp01((float)currentCompletedForDisplay / (float)challengeGoal);
		float progressDelta = targetProgress - baseProgress;
		float animationTime = 0.0f;

		while (animationTime < m_AnimationDuration)
		{
			animationTime += Time.deltaTime;
			float normalizedAnimationTime = Mathf.Clamp01(animationTime / m_AnimationDuration);
			m_ProgressBar.fillAmount = baseProgress + (progressDelta * normalizedAnimationTime);

			// the number should lerp in steps (from 0 to 1 to 2 and so on, not just interpolate from 0 to 5)
			int progressNumber = Mathf.FloorToInt(a_PreviousProgress + ((currentCompletedForDisplay - a_PreviousProgress) * normalizedAnimationTime));
			// e.g. from 2 to 7 at halfway gives floor(4.5) = 4.
			SetProgressLabelText(progressNumber);

			yield return null;
		}

		// The start and stop callbacks bracket the fill, so the owner can run a sound for exactly
		// that span.
		Utils.SafeCall(m_OnAnimationStopped);

		UpdateUIBasedOnStatus(challengeStatus);
		// Saving the displayed value as the snapshot keeps a later OnShow with no change from
		// replaying the fill. For Completed this stores the goal, not the raw count.
		m_Challenge.SetCurrentAsPrevious();
		m_Challenge.m_PreviousCompleted = currentCompletedForDisplay;

		// play this animation last due to the waiting above
		if (challengeStatus == EChallengeStatus.Completed && m_NewlyCompletedAnimation != null)
		{
			m_NewlyCompletedAnimation.Play();
		}
	}

	/// <summary>
	/// Hands this row to the owner, which reads its challenge to build the claim request.
	/// </summary>
	void OnClaimClicked(GameObject a_Button)
	{
		Utils.SafeCall(m_OnClaimReward, this);
	}
}
