using System.Collections.Generic;
using Xunit;

/// <summary>
/// The rank-up popup chain (rank-up, coin reward, one unlock popup per unlock) and the reward popup chains, on
/// the popups as a menu scene holds them, clicked through as NGUI does.
/// </summary>
public class RankupTests : GameTestBase
{
	[Fact]
	public void RankUpShowsTheRankPopupThenTheCoinRewardThenEachUnlock()
	{
		LogInOffline();
		PopupManager popups = PopupScene.Load();
		List<string> steps = new List<string>();
		List<GameData.UnlockInfoElement> unlocks = GameData.GetUnlockInfoElementsBetweenRanks(1, 3);
		Assert.NotEmpty(unlocks);

		// As in the popup's prefab, the rank labels show the rank placeholder.
		UILabel newRank = Get<UILabel>(popups.RankUpPopup, "m_NewRankLabel");
		newRank.localize.key = "Replace_PlayerRank";

		RankupPopupSequence.ShowRankupPopup(1, 3, 2, () => steps.Add("ticker"), () => steps.Add("closed"), () => steps.Add("done"));

		Assert.True(popups.RankUpPopup.IsActive());
		Assert.Equal("3", newRank.text);
		PopupScene.Click(popups.RankUpPopup, "m_OKButton");
		Assert.Equal(new[] { "closed" }, steps);
		Assert.False(popups.RankUpPopup.IsActive());
		Assert.Equal("Label_Reward_RankUp", Get<UILabel>(popups.RankUpRewardPopup, "m_ItemLabel").localize.key);
		PopupScene.Click(popups.RankUpRewardPopup, "m_OKButton");
		Assert.Equal(new[] { "closed", "ticker" }, steps);
		for (int i = 0; i < unlocks.Count; i++)
		{
			Assert.True(popups.UnlockPopup.IsActive());
			PopupScene.Click(popups.UnlockPopup, "m_OKButton");
		}
		Assert.Equal(new[] { "closed", "ticker", "done" }, steps);
	}

	[Fact]
	public void RewardChainsShowOnePopupPerItemAndABareRankUpEndsAsItsPopupCloses()
	{
		LogInOffline();
		PopupManager popups = PopupScene.Load();
		List<ItemContent> items = new List<ItemContent> { new ItemContent_Credits(500), new ItemContent_Coins(3) };
		List<ItemContent> shown = new List<ItemContent>();
		bool done = false;

		Popups.ShowRewardPopups(popups.RewardPopup, "Label_Title", items, () => done = true, shown.Add);
		Assert.Equal("Label_ContentPopUp_Credits", Get<UILabel>(popups.RewardPopup, "m_ItemLabel").localize.key);
		PopupScene.Click(popups.RewardPopup, "m_OKButton");
		Assert.Equal("Label_Reward_RankUp", Get<UILabel>(popups.RewardPopup, "m_ItemLabel").localize.key);
		Assert.False(done);
		PopupScene.Click(popups.RewardPopup, "m_OKButton");
		Assert.True(done);
		Assert.Equal(items, shown);

		// Without coins and unlocks (a rank whose next one unlocks nothing) the chain ends as the rank popup closes.
		int rank = 1;
		while (GameData.GetUnlockInfoElementsBetweenRanks(rank, rank + 1).Count > 0)
		{
			rank++;
		}
		bool rankDone = false;
		RankupPopupSequence.ShowRankupPopup(rank, rank + 1, 0, null, null, () => rankDone = true);
		PopupScene.Click(popups.RankUpPopup, "m_OKButton");
		Assert.True(rankDone);
		Assert.False(popups.UnlockPopup.IsActive());
	}
}
