using System;
using System.Collections.Generic;

/// <summary>
/// Chains of popups shown one after another: one per completed challenge, or one per reward.
/// </summary>
public static class Popups
{
	/// <summary>
	/// Shows PopupManager's ChallengeCompletePopup for each challenge in turn, then calls a_OnAllClosed. Choosing
	/// "go to challenges" ends the chain there and calls a_OnGoToChallenges instead; without that callback the
	/// choice just moves on. A null or empty list calls a_OnAllClosed at once.
	/// </summary>
	public static void ShowChallengeCompletePopups(List<ChallengeProgress> a_Challenges, Action<ChallengeProgress> a_OnGoToChallenges = null, Action a_OnAllClosed = null)
	{
		ShowChallengeCompletePopup(a_Challenges, 0, a_OnGoToChallenges, a_OnAllClosed);
	}

	/// <summary>
	/// Shows a_Popup for each item in turn with the title a_TitleKey, calls a_OnEachShown with each item as its
	/// popup closes, then a_OnAllShown. A null or empty list calls a_OnAllShown at once.
	/// </summary>
	public static void ShowRewardPopups(RewardPopup a_Popup, string a_TitleKey, List<ItemContent> a_Items, Action a_OnAllShown, Action<ItemContent> a_OnEachShown = null)
	{
		ShowRewardPopup(a_Popup, a_TitleKey, a_Items, 0, a_OnAllShown, a_OnEachShown);
	}

	private static void ShowChallengeCompletePopup(List<ChallengeProgress> a_Challenges, int a_Index, Action<ChallengeProgress> a_OnGoToChallenges, Action a_OnAllClosed)
	{
		if (a_Challenges == null || a_Index >= a_Challenges.Count)
		{
			Utils.SafeCall(a_OnAllClosed);
			return;
		}

		Action showNext = () => ShowChallengeCompletePopup(a_Challenges, a_Index + 1, a_OnGoToChallenges, a_OnAllClosed);
		Action<ChallengeProgress> onGoToChallenges = a_OnGoToChallenges;
		if (onGoToChallenges == null)
		{
			onGoToChallenges = (ChallengeProgress a_Challenge) => showNext();
		}
		PopupManager.Get().ChallengeCompletePopup.ActivateForCompletedChallenge(a_Challenges[a_Index], showNext, onGoToChallenges);
	}

	private static void ShowRewardPopup(RewardPopup a_Popup, string a_TitleKey, List<ItemContent> a_Items, int a_Index, Action a_OnAllShown, Action<ItemContent> a_OnEachShown)
	{
		if (a_Items == null || a_Index >= a_Items.Count)
		{
			Utils.SafeCall(a_OnAllShown);
			return;
		}

		ItemContent item = a_Items[a_Index];
		a_Popup.Activate(item, a_TitleKey, () =>
		{
			Utils.SafeCall(a_OnEachShown, item);
			ShowRewardPopup(a_Popup, a_TitleKey, a_Items, a_Index + 1, a_OnAllShown, a_OnEachShown);
		});
	}
}
