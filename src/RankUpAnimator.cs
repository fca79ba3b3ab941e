using System;
using UnityEngine;

/// <summary>
/// Animates the player bar's rank bar across rank-ups: it fills to the end for each rank gained, starts
/// empty at the next rank (the rank label following), and ends at the new progress.
/// </summary>
public class RankUpAnimator : MonoBehaviour
{
	[SerializeField]
	private FilledSpriteAnimator m_RankBar;

	/// <summary>Shows the rank with a "Replace_PlayerRank" placeholder; optional.</summary>
	[SerializeField]
	private UILabel m_RankLabel;

	/// <summary>Highlight of the bar while stats tick; optional.</summary>
	[SerializeField]
	private UITweenTargetColor m_RankBarTween;

	/// <summary>
	/// Animates from a_OldProgress at a_OldRank to a_NewProgress at a_NewRank (progress 0 to 1 within a rank)
	/// in a_Duration seconds in all, or at the bar's own speed for -1; then calls a_OnReady.
	/// </summary>
	public void Animate(int a_OldRank, int a_NewRank, float a_OldProgress, float a_NewProgress, float a_Duration, Action a_OnReady)
	{
		m_RankBar.SetValue(a_OldProgress, true, null);
		SetRankLabel(a_OldRank);

		// The bar travels the rest of the old rank, every whole rank between, and the new progress.
		int ranksGained = Mathf.Max(0, a_NewRank - a_OldRank);
		float distance = (ranksGained == 0) ? Mathf.Abs(a_NewProgress - a_OldProgress) : (1f - a_OldProgress) + (ranksGained - 1) + a_NewProgress;
		float durationPerUnit = (a_Duration > 0f && distance > 0f) ? a_Duration / distance : -1f;
		AnimateRank(a_OldRank, a_NewRank, a_OldProgress, a_NewProgress, durationPerUnit, a_OnReady);
	}

	/// <summary>Plays the bar's highlight forward, or back to its own colour.</summary>
	public void PlayRankBarTween(bool a_Forward)
	{
		if (m_RankBarTween != null)
		{
			m_RankBarTween.Play(a_Forward);
		}
	}

	private void AnimateRank(int a_Rank, int a_NewRank, float a_FromProgress, float a_NewProgress, float a_DurationPerUnit, Action a_OnReady)
	{
		if (a_Rank >= a_NewRank)
		{
			m_RankBar.SetValue(a_NewProgress, false, SegmentDuration(a_FromProgress, a_NewProgress, a_DurationPerUnit), a_OnReady);
			return;
		}

		m_RankBar.SetValue(1f, false, SegmentDuration(a_FromProgress, 1f, a_DurationPerUnit), () =>
		{
			int nextRank = a_Rank + 1;
			SetRankLabel(nextRank);
			m_RankBar.SetValue(0f, true, null);
			AnimateRank(nextRank, a_NewRank, 0f, a_NewProgress, a_DurationPerUnit, a_OnReady);
		});
	}

	/// <summary>Seconds for one stretch of the bar; -1 lets the bar use its own speed.</summary>
	private static float SegmentDuration(float a_From, float a_To, float a_DurationPerUnit)
	{
		return a_DurationPerUnit > 0f ? Mathf.Abs(a_To - a_From) * a_DurationPerUnit : -1f;
	}

	private void SetRankLabel(int a_Rank)
	{
		if (m_RankLabel != null)
		{
			m_RankLabel.localize.ReplacekeyWithString("Replace_PlayerRank", a_Rank.ToString());
		}
	}
}
