using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

// DESC: This is the screen that shows the player's Challenges
public class ChallengesScreen : ScreenBase
{
	[SerializeField]
	private Tab m_DailyTab;
	[SerializeField]
	private Tab m_WeeklyTab;
	[SerializeField]
	private Tab m_AllTimeTab;

	private EChallengeCategory m_SelectedTab;
	private Tab[] m_Tabs;

	private ManualPlayerInfoBar m_ManualPlayerInfoBar;
	private BaseEditor.BaseUpdateProvider m_BaseUpdateProvider;
	private IPlayerInfoBarController m_PlayerInfoBarController;

	[SerializeField]
	private string m_DeadlinePassedPopupTitle = "Label_DeadlinePassedTitle";
	[SerializeField]
	private string m_DeadlinePassedPopupMessage = "Label_DeadlinePassed";

	private bool m_FuelAutoSynced = true;

	[Serializable]
	private class Tab
	{
		public UICheckbox m_Button;
		public ChallengeList m_List;

		public GameObject[] m_ShownNormally;
		public GameObject[] m_ShownOnUnclaimedRewards;

		[HideInInspector]
		public bool m_ListContentNeedsToBeCreated = true;

		public void Validate(string a_ObjectName)
		{
			// You can validate tab variables here.
		}
	}

	public void Initialise(BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, IPlayerInfoBarController a_PlayerInfoBarController)
	{
		m_BaseUpdateProvider = a_BaseUpdateProvider;
		m_PlayerInfoBarController = a_PlayerInfoBarController;
		m_ManualPlayerInfoBar = new ManualPlayerInfoBar(OwnerMenu.PlayerInfoBar);
	}

	public void OpenChallengesScreen(ChallengeProgress a_ChallengeToShow)
	{
		OpenChallengesScreen(Player.Get().Challenges.GetCategory(a_ChallengeToShow));
	}

	public void OpenChallengesScreen(EChallengeCategory a_TabToShow)
	{
		Player player;
		if (Player.TryGetInstance(out player))
		{
			player.ClearPendingNewlyCompletedChallenges();
		}

		m_SelectedTab = a_TabToShow;
		OwnerMenu.GoToScreen<ChallengesScreen>();
	}

	protected override void Awake()
	{
		base.Awake();

		// The tab array is indexed by the category's integer value, so this relies on the enum
		// having exactly three members in the order daily, weekly, all-time; a fourth member
		// leaves a null slot that the loop below dereferences.
		int numCategories = Enum.GetNames(typeof(EChallengeCategory)).Length;
		m_Tabs = new Tab[numCategories];
		m_Tabs[(int)EChallengeCategory.Daily] = m_DailyTab;
		m_Tabs[(int)EChallengeCategory.Weekly] = m_WeeklyTab;
		m_Tabs[(int)EChallengeCategory.AllTime] = m_AllTimeTab;

		foreach (Tab tab in m_Tabs)
		{
			tab.m_ListContentNeedsToBeCreated = true;
			UIEventListener.Get(tab.m_Button.gameObject).onClick += OnTabButtonClicked;
			tab.m_List.Initialise(OnClaimChallengeRewards);
		}
	}

	protected override void OnShown()
	{
		if (m_BaseUpdateProvider != null)
		{
			m_BaseUpdateProvider.Invoke(InitialiseUI);
		}
		else
		{
			InitialiseUI();
		}
	}

	private void InitialiseUI()
	{
		// ShowTab overwrites m_SelectedTab, so the requested tab is captured first.
		EChallengeCategory tab = m_SelectedTab; // Save the currently selected tab since this gets overwritten in ShowTab

		Player player = Player.Get();
		// Expired categories are reset before the lists are built, so the first view never shows
		// challenges whose deadline has already passed.
		player.Challenges.ResetChallengesIfDeadlinePassed((int)player.NowUTC.ToEpochTime());

		for (int i = 0; i < m_Tabs.Length; i++)
		{
			// Every list is marked stale because OnHidden cleared all widgets; each is rebuilt
			// lazily when its tab is next shown.
			m_Tabs[i].m_ListContentNeedsToBeCreated = true;
			UpdateTabButtonVisuals(m_Tabs[i], player.HasUnclaimedChallengeRewardsInCategory((EChallengeCategory)i));
		}

		// Subscribed here and removed in OnHidden, so each show/hide pair adds and removes exactly
		// one handler.
		player.OnUnclaimedChallengeRewardsPerCategoryStatusChanged += OnUnclaimedChallengeRewardsPerCategoryStatusChanged;
		// Forced, because the saved tab usually equals m_SelectedTab and would otherwise be
		// skipped as unchanged.
		ShowTab(tab, true);

		// The coroutine stops when the screen's game object is deactivated, so each show starts
		// one new monitor.
		StartCoroutine(MonitorChallengeDeadlines());
	}

	protected override void OnHidden()
	{
		// Nobody cares about this event anymore so stop listening to it
		Player.Get().OnUnclaimedChallengeRewardsPerCategoryStatusChanged -= OnUnclaimedChallengeRewardsPerCategoryStatusChanged;

		// Clear widgets
		m_Tabs[(int)m_SelectedTab].m_List.OnHide();
		foreach (Tab tab in m_Tabs)
		{
			// Remove all the widgets
			tab.m_List.Clear();
		}
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();
	}

	private void OnTabButtonClicked(GameObject a_Button)
	{
		// The clicked checkbox has already toggled by the time this runs, so the first checked
		// button decides the tab.
		for (int i = 0; i < m_Tabs.Length; i++)
		{
			if (m_Tabs[i].m_Button.isChecked)
			{
				ShowTab((EChallengeCategory)i);
				break;
			}
		}
	}

	private void ShowTab(EChallengeCategory a_Tab, bool a_Force = false)
	{
		if (a_Tab != m_SelectedTab || a_Force)
		{
			m_SelectedTab = a_Tab;

			// Make sure ALL buttons are checked / unchecked; showing only one list
			for (int i = 0; i < m_Tabs.Length; i++)
			{
				ChallengeList list = m_Tabs[i].m_List;
				bool show = (i == (int)a_Tab);

				// Setting isChecked on every button keeps exactly one checked even when the change
				// came from code rather than a click.
				m_Tabs[i].m_Button.isChecked = show; // You may do this more than once, but that's ok since it should not get stuck in an event loop
				// Only lists whose visibility changes get OnShow/OnHide, unless forced, so a list
				// is not shown twice in a row.
				if (show != list.gameObject.activeSelf || a_Force)
				{
					list.gameObject.SetActive(show);
					if (show)
					{
						if (m_Tabs[i].m_ListContentNeedsToBeCreated)
						{
							RefreshList((EChallengeCategory)i);
						}

						list.OnShow();
					}
					else
					{
						list.OnHide();
					}
				}
			}
		}
	}

	private void UpdateTabButtonVisuals(Tab a_Tab, bool a_HasUnclaimedRewards)
	{
		if (a_Tab.m_ShownNormally != null)
		{
			foreach (GameObject obj in a_Tab.m_ShownNormally)
			{
				if (obj != null)
				{
					obj.SetActive(!a_HasUnclaimedRewards);
				}
			}
		}
		if (a_Tab.m_ShownOnUnclaimedRewards != null)
		{
			foreach (GameObject obj in a_Tab.m_ShownOnUnclaimedRewards)
			{
				if (obj != null)
				{
					obj.SetActive(a_HasUnclaimedRewards);
				}
			}
		}
	}

	/// <summary>
	/// Builds the list items from the current progress table and clears the stale flag for that
	/// category.
	/// </summary>
	private void RefreshList(EChallengeCategory a_Category)
	{
		ChallengeProgressTable challengeTable = Player.Get().Challenges;
		m_Tabs[(int)a_Category].m_List.CreateItems(challengeTable.GetByCategory(a_Category),
		                                           challengeTable.GetDeadlineUTCForCategory(a_Category));
		m_Tabs[(int)a_Category].m_ListContentNeedsToBeCreated = false;
	}

	private void RefreshCurrentList()
	{
		RefreshList(m_SelectedTab);
		m_Tabs[(int)m_SelectedTab].m_List.OnShow();
	}

	private IEnumerator MonitorChallengeDeadlines()
	{
		// Keep checking if the deadline to complete a given challenge is passed
		const float updateInterval = 1.0f;  // No need to check "at full speed"
		while (true)
		{
			Player player;
			if (Player.TryGetInstance(out player))
			{
				// Just recreate the lists of challenges if a deadline has passed. It's simpler and less error-prone than trying to only refresh the deadline passed ones.
				// The new list will pick up the appropriate new challenges, since the deadline has passed on the old set of challenges.
				int epochTimeNow = (int)(player.NowUTC.ToEpochTime());
				ChallengeProgressTable progressTable = player.Challenges;
				bool anyDeadlinePassed = false;
				// Loop index doubles as the category value, relying on the same tab-to-enum
				// ordering as Awake.
				for (int i = 0; i < m_Tabs.Length; i++)
				{
					EChallengeCategory category = (EChallengeCategory)i;
					if (progressTable.HasDeadlinePassed(category, epochTimeNow))
					{
						anyDeadlinePassed = true;
						m_Tabs[i].m_ListContentNeedsToBeCreated = true;
					}
				}
				if (anyDeadlinePassed)
				{
					// One reset call covers every expired category; lists of hidden tabs are only
					// flagged and rebuild when selected.
					progressTable.ResetChallengesIfDeadlinePassed(epochTimeNow);
					if (m_Tabs[(int)m_SelectedTab].m_ListContentNeedsToBeCreated)
					{
						// The flag is cleared before the popup so the next pass does not show a
						// second popup while this one is open.
						m_Tabs[(int)m_SelectedTab].m_ListContentNeedsToBeCreated = false;

						bool popupClosed = false;
						PopupManager.Get().OkPopup.ActivateWithTitle(m_DeadlinePassedPopupTitle, m_DeadlinePassedPopupMessage, string.Empty, delegate
						{
							popupClosed = true;
							RefreshCurrentList();
						});

						// Monitoring pauses while the popup is open; the list is refreshed by the
						// popup callback, not here.
						while (!popupClosed)
						{
							yield return null;
						}
					}
				}
			}

			yield return new WaitForSeconds(updateInterval);
		}
	}

	private void OnUnclaimedChallengeRewardsPerCategoryStatusChanged(bool[] a_HasUnclaimedChallengeRewards)
	{
		// Assumes the array is indexed by category and no longer than m_Tabs.
		for (int i = 0; i < a_HasUnclaimedChallengeRewards.Length; i++)
		{
			UpdateTabButtonVisuals(m_Tabs[i], a_HasUnclaimedChallengeRewards[i]);
		}
	}

	// Challenge claim delegate
	private void OnClaimChallengeRewards(int[] a_ChallengeIndices, ChallengeList.EClaimType a_ClaimType)
	{
		// An empty claim does nothing: no waiting screen and no server request.
		if (a_ChallengeIndices.Length > 0)
		{
			// Prevent dead screen issues
			if (m_BaseUpdateProvider != null)
			{
				m_BaseUpdateProvider.Invoke(
					() =>
					{
						ClaimRewards(a_ChallengeIndices, a_ClaimType);
					}
				);
			}
			else
			{
				ClaimRewards(a_ChallengeIndices, a_ClaimType);
			}
		}
	}

	private void ClaimRewards(int[] a_ChallengeIndices, ChallengeList.EClaimType a_ClaimType)
	{
		// Waitings screen
		PopupManager.Get().ShowWaitingScreen();

		// Sync data for the rank bar animation
		int oldRank = Player.Get().Rank;
		int oldXP = Player.Get().Experience;

		// Animate HUD values (pops up counters for rank and coins if they increase)
		m_ManualPlayerInfoBar.SyncToPlayer();
		// Energy and player info auto-sync are switched off so the HUD keeps showing pre-claim
		// values until the rewards are ticked in; they are turned back on in SyncCoinsAndEnergy,
		// AddReward and after the rank animation.
		OwnerMenu.PlayerInfoBar.SetAutoSyncEnergy(false);
		m_FuelAutoSynced = false;

		if (m_PlayerInfoBarController != null)
		{
			m_PlayerInfoBarController.AllowPlayerInfoAutoSync(false);
		}

		Player.Get().ClaimChallengeRewards(a_ChallengeIndices, new Player.ClaimCallback(
			(List<ItemContent> a_Rewards, RankUpData a_RankUpData, int[] a_ProcessedClaims, List<EChallengeCategory> a_CategoriesWithUpdates, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
			{
				StartDisplayRewardsCoroutine(a_ChallengeIndices, a_ClaimType, a_Rewards, a_ProcessedClaims, oldRank, oldXP, a_RankUpData,
				                             a_CategoriesWithUpdates, a_NewlyCompletedChallenges);
			})
		);
	}

	private void StartDisplayRewardsCoroutine(int[] a_ClaimedChallengeIndices, ChallengeList.EClaimType a_ClaimType, List<ItemContent> a_Rewards,
	                                          int[] a_ProcessedClaims, int a_OldRank, int a_OldXP, RankUpData a_RankUpData,
	                                          List<EChallengeCategory> a_CategoriesWithUpdates, List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		StartCoroutine(DisplayRewardsCoroutine(a_ClaimedChallengeIndices, a_ClaimType, a_Rewards, a_ProcessedClaims, a_OldRank, a_OldXP, a_RankUpData,
		                                       a_CategoriesWithUpdates, a_NewlyCompletedChallenges));
	}

	private IEnumerator DisplayRewardsCoroutine(int[] a_ClaimedChallengeIndices, ChallengeList.EClaimType a_ClaimType, List<ItemContent> a_Rewards,
	                                            int[] a_ProcessedClaims, int a_OldRank, int a_OldXP, RankUpData a_RankUpData,
	                                            List<EChallengeCategory> a_CategoriesWithUpdates, List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		PopupManager.Get().HideWaitingScreen();

		// Analytics
		ChallengeProgressTable progressTable = Player.Get().Challenges;
		foreach (int serverIndex in a_ProcessedClaims)
		{
			ChallengeProgress challenge = progressTable.GetByServerIndex(serverIndex);
			if (challenge != null)
			{
				AnalyticsManager.Get().Track("om_challenge", new Dictionary<string, string>
					{
						{ "challenge_category", progressTable.GetCategory(challenge).ToString() },
						{ "challenge_id", challenge.m_Definition.m_Type.ToString() + "_" + challenge.m_Definition.m_Goal.ToString() },
					});
			}
		}

		// Show rewards
		if (a_Rewards.Count == 0) // Maybe no rewards because of hard caps? Check if we have unclaimed challenges, and pop up gold cap warning if needed
		{
			bool hasUnclaimedChallenges = Player.Get().HasUnclaimedChallengeRewards;
			if (hasUnclaimedChallenges)
			{
				UICommon.ShowArsenalHardCapWarning(PopupManager.Get().OkPopup, null);
			}
		}
		else
		{
			// Start with adding all the rewards, then remove the Units from the ones to be displayed, since we'll show those separately.
			// The reason we add now is so that they go in the right place so that we can still tick up resource values from the ones currently displayed.
			foreach (ItemContent reward in a_Rewards)
			{
				AddReward(reward);
			}
			// After every reward is applied to the HUD, only Unit rewards stay in the list for the
			// reward popups and the arsenal warning.
			a_Rewards.RemoveAll(reward => reward.ItemType != ItemContent.EItemType.Unit);

			// Tell the player the challenge they just claimed, if there are new rewards involved.
			// We have to limit this to Single claims because ChallengeCompletePopup isn't/shouldn't be capable of displaying units.
			if (a_ClaimType == ChallengeList.EClaimType.Single && a_ClaimedChallengeIndices.Length > 0)
			{
				// Only the first claimed challenge is shown, even when several were claimed
				// together.
				ChallengeProgress claimedChallenge = progressTable.GetByServerIndex(a_ClaimedChallengeIndices[0]);
				bool claimPopupClosed = false;
				ChallengeCompletePopup popup = PopupManager.Get().ChallengeClaimPopup;
				popup.ActivateForClaimedChallenge(claimedChallenge, delegate
				{
					claimPopupClosed = true;
				});

				while (!claimPopupClosed)
				{
					yield return null;
				}
			}

			bool popupClosed = false;
			Popups.ShowRewardPopups(PopupManager.Get().RewardPopup, "Label_ClaimRewardTitle", a_Rewards, delegate
			{
				popupClosed = true;
			}, AddReward);
			while (!popupClosed)
			{
				yield return null;
			}
		}

		// Each branch below calls onRankUpDone exactly once, so the wait loop after them always
		// ends.
		bool rankUpDone = false;
		Action onRankUpDone = delegate
		{
			rankUpDone = true;
		};

		// Ranking up animation
		if (a_RankUpData.NewRank != a_OldRank)
		{
			RankupPopupSequence.Execute(a_OldRank, a_RankUpData.NewRank, a_OldXP, a_RankUpData.NewXP, a_RankUpData.RewardGold, -1f, OwnerMenu.PlayerInfoBar,
				SyncRankAndXP, SyncCoinsAndEnergy, null, onRankUpDone);
		}
		else
		{
			// Coins and energy are synced now because no rank-up sequence will do it.
			SyncCoinsAndEnergy();

			// If the new xp isn't the same as old, show the animation
			if (a_OldXP != a_RankUpData.NewXP)
			{
				float oldProgressToNextRank = PlayerFunctions.GetProgressToNextRank(a_OldRank, a_OldXP);
				float newProgressToNextRank = PlayerFunctions.GetProgressToNextRank(a_RankUpData.NewRank, a_RankUpData.NewXP);
				OwnerMenu.PlayerInfoBar.UpdateRankbar(a_OldRank, a_RankUpData.NewRank, oldProgressToNextRank, newProgressToNextRank, -1.0f, onRankUpDone);
			}
			else
			{
				onRankUpDone();  // Just let it fall through without an animation
			}
		}

		// Wait for rank up animation to finish
		while (!rankUpDone)
		{
			yield return null;
		}

		if (m_PlayerInfoBarController != null)
		{
			m_PlayerInfoBarController.AllowPlayerInfoAutoSync(true);
		}

		// After claiming Units, display a popup if you have too many Units
		bool arsenalWarningClosed = false;
		// The flag starts true when no warning was shown, so the loop below is skipped instead of
		// waiting on a callback that never comes.
		arsenalWarningClosed = !(TryShowArsenalWarning(a_Rewards, delegate
			{
				arsenalWarningClosed = true;
			}));

		while (!arsenalWarningClosed)
		{
			yield return null;
		}

		// Refresh list
		foreach (EChallengeCategory category in a_CategoriesWithUpdates)
		{
			// Only the categories the server reported as changed are rebuilt; the current tab is
			// always refreshed.
			m_Tabs[(int)category].m_ListContentNeedsToBeCreated = true;
		}
		RefreshCurrentList();

		// Complete new challenges
		Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges, delegate(ChallengeProgress a_Challenge)
		{
			ShowTab(progressTable.GetCategory(a_Challenge));
		}, null);
	}

	private void AddReward(ItemContent a_Reward)
	{
		switch (a_Reward.ItemType)
		{
			case ItemContent.EItemType.Credits:
			{
				ItemContent_Credits item = a_Reward as ItemContent_Credits;
				if (item != null)
				{
					int newCredits = m_ManualPlayerInfoBar.Credits + item.Amount;
					// The displayed credits are capped at MaxCredits; for example 900 shown plus a
					// reward of 300 with a cap of 1000 shows 1000.
					m_ManualPlayerInfoBar.Credits = Mathf.Min(newCredits, Player.Get().MaxCredits);
					m_ManualPlayerInfoBar.Update(false);
				}
				break;
			}
			case ItemContent.EItemType.Coins:
			{
				ItemContent_Coins item = a_Reward as ItemContent_Coins;
				if (item != null)
				{
					m_ManualPlayerInfoBar.Coins = (m_ManualPlayerInfoBar.Coins + item.Amount);
					m_ManualPlayerInfoBar.Update(false);
				}
				break;
			}
			case ItemContent.EItemType.Fuel:
			{
				// A fuel reward only turns energy auto-sync back on; it does not add an amount to
				// the HUD.
				if (!m_FuelAutoSynced)
				{
					m_FuelAutoSynced = true;
					OwnerMenu.PlayerInfoBar.SetAutoSyncEnergy(true);
				}
				break;
			}
			case ItemContent.EItemType.Xp:
			{
				// Rank animates, so nothing to do really
				break;
			}
			case ItemContent.EItemType.Unit:
			{
				break;
			}
			default:
			{
				break;
			}
		}
	}

	private void SyncRankAndXP()
	{
		m_ManualPlayerInfoBar.SyncRankWithPlayerData();
		m_ManualPlayerInfoBar.SyncExperienceWithPlayerData();
		m_ManualPlayerInfoBar.Update(true);
	}

	private void SyncCoinsAndEnergy()
	{
		m_ManualPlayerInfoBar.SyncCoinsWithPlayerData();
		m_ManualPlayerInfoBar.Update(false);

		if (!m_FuelAutoSynced)
		{
			m_FuelAutoSynced = true;
			OwnerMenu.PlayerInfoBar.SetAutoSyncEnergy(true);
		}
	}

	private bool TryShowArsenalWarning(List<ItemContent> a_Rewards, Action a_OnOk)
	{
		if (ItemContent.ContainsUnit(a_Rewards) && PopupManager.Get().OkPopup != null)
		{
			return UICommon.TryShowArsenalWarning(PopupManager.Get().OkPopup, a_OnOk);
		}
		return false;
	}

	/// <summary>
	/// Called in the editor when the prefab changes; Tab is a reference type, so each call acts on
	/// the serialized instance.
	/// </summary>
	private void OnValidate()
	{
		// Verify that the indirections for all tabs are assigned properly in the prefab. Use the fact that classes are reference-types to iterate.
		m_DailyTab.Validate("m_DailyTab");
		m_WeeklyTab.Validate("m_WeeklyTab");
		m_AllTimeTab.Validate("m_AllTimeTab");
	}
}
