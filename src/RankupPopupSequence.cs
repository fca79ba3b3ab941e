using System;
using System.Collections.Generic;

/// <summary>
/// The rank-up sequence: the rank bar ticks up to the new rank, then the rank-up popup, the coin reward
/// popup and one unlock popup per thing unlocked by the new ranks follow one after another.
/// </summary>
public static class RankupPopupSequence
{
	private const string RewardTitleKey = "Label_RankUpTitle";

	/// <summary>
	/// Animates a_PlayerInfoBar's rank bar from the old rank and XP to the new ones (a_TickDuration -1 for the
	/// bar's own speed), calls a_SyncRankAndXP, then runs ShowRankupPopup.
	/// </summary>
	public static void Execute(int a_OldRank, int a_NewRank, int a_OldXP, int a_NewXP, int a_RewardCoins, float a_TickDuration, PlayerInfoBar a_PlayerInfoBar,
		Action a_SyncRankAndXP, Action a_OnRankTickerDone, Action a_OnRankUpPopupClosed, Action a_OnDone)
	{
		float oldProgress = PlayerFunctions.GetProgressToNextRank(a_OldRank, a_OldXP);
		float newProgress = PlayerFunctions.GetProgressToNextRank(a_NewRank, a_NewXP);
		a_PlayerInfoBar.UpdateRankbar(a_OldRank, a_NewRank, oldProgress, newProgress, a_TickDuration, () =>
		{
			Utils.SafeCall(a_SyncRankAndXP);
			ShowRankupPopup(a_OldRank, a_NewRank, a_RewardCoins, a_OnRankTickerDone, a_OnRankUpPopupClosed, a_OnDone);
		});
	}

	/// <summary>
	/// Shows the rank-up popup (a_OnRankUpPopupClosed as it closes), then the coin reward when there is one
	/// (a_OnRankTickerDone after it, or at once without one), then the unlock popups, then calls a_OnDone.
	/// </summary>
	public static void ShowRankupPopup(int a_OldRank, int a_NewRank, int a_RewardCoins, Action a_OnRankTickerDone, Action a_OnRankUpPopupClosed, Action a_OnDone)
	{
		PopupManager popupManager = PopupManager.Get();
		popupManager.RankUpPopup.Activate(a_OldRank, a_NewRank, () =>
		{
			Utils.SafeCall(a_OnRankUpPopupClosed);
			List<GameData.UnlockInfoElement> unlocks = GameData.GetUnlockInfoElementsBetweenRanks(a_OldRank, a_NewRank);
			Action showUnlocks = () =>
			{
				Utils.SafeCall(a_OnRankTickerDone);
				ShowUnlockPopup(popupManager.UnlockPopup, unlocks, 0, a_OnDone);
			};
			if (a_RewardCoins > 0)
			{
				popupManager.RankUpRewardPopup.Activate(new ItemContent_Coins(a_RewardCoins), RewardTitleKey, showUnlocks);
			}
			else
			{
				showUnlocks();
			}
		});
	}

	private static void ShowUnlockPopup(UnlockPopup a_Popup, List<GameData.UnlockInfoElement> a_Unlocks, int a_Index, Action a_OnDone)
	{
		if (a_Index >= a_Unlocks.Count)
		{
			Utils.SafeCall(a_OnDone);
			return;
		}
		a_Popup.Activate(a_Unlocks[a_Index], () => ShowUnlockPopup(a_Popup, a_Unlocks, a_Index + 1, a_OnDone));
	}
}
