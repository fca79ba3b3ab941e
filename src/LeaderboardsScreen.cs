/*
 * Shows a trophy leaderboard, either global or ally, chosen by which tab checkbox is checked.
 * Awake hooks every tab click and the Game Center button, then builds a four-slot details table
 * indexed by type * 2 + mode. OnShown and each tab click go through TryRefresh. TryRefresh shows
 * the selected list and asks the server for fresh entries at most once per RefreshTime seconds for
 * that list. Server callbacks fill the list, hide the waiting screen, send an analytics event and
 * may start the guide. A failure flags the currently selected entry and shows the no-leaderboard
 * panel until its cooldown passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardsScreen : ScreenBase
{
	[SerializeField]
	private string m_ScreenTitleTrophy = "Label_LeaderboardModeTrophy";

	/// <summary>
	/// Passed as the entry count to GetLeaderboard; the ally query takes no count.
	/// </summary>
	private const int MaxLeaderboardEntries = 100;
	/// <summary>
	/// Seconds of real time between server queries for one leaderboard; a failed query also keeps
	/// the error panel up for the rest of this window.
	/// </summary>
	private const float RefreshTime = 30f;

	[SerializeField]
	private UILabel m_TimeToReset;
	[SerializeField]
	private TrophyLeaderboardsTabs m_TrophyTabs;

	[SerializeField]
	private AlliesLeaderboardsTabs m_AllyFilterTabs;

	[SerializeField]
	private GameObject m_IOSTabBar;
	[SerializeField]
	private GameObject m_AndroidTabBar;

	[SerializeField]
	private Button3D m_GameCenterButton;

	[SerializeField]
	private GameObject m_LeaderboardElement;

	[SerializeField]
	private LeaderboardList m_LeaderboardList;

	[SerializeField]
	private LeaderboardList m_AllyLeaderboardList;

	[SerializeField]
	private GameObject m_NoLeaderboard;

	/// <summary>
	/// Indexed by GetIndexForLeaderboard; Awake fills only the global and ally trophy slots and
	/// leaves the other two null, which is why ShowLeaderboard and ShowErrorMessage skip null
	/// entries.
	/// </summary>
	private LeaderboardDetails[] m_LeaderboardDetails;

	private GameObject WaitingScreen
	{
		get
		{
			return PopupManager.Get().WaitingScreen;
		}
	}

	/// <summary>
	/// Per-leaderboard state: the query to run, the title, the list object to toggle and the
	/// cooldown and failure flags TryRefresh reads.
	/// </summary>
	private class LeaderboardDetails
	{
		public Action m_Refresh;
		public string m_ScreenTitle;
		public GameObject m_LeaderboardList;
		public float m_NextRefreshAllowedTime;
		public bool m_LastQueryFailed;

		public LeaderboardDetails(Action a_Refresh, string a_ScreenTitle, LeaderboardList a_LeaderboardList)
		{
			m_Refresh = a_Refresh;
			// float.MinValue makes the first TryRefresh for this list always query the server.
			m_NextRefreshAllowedTime = float.MinValue;
			m_ScreenTitle = a_ScreenTitle;
			if(a_LeaderboardList != null)
			{
				m_LeaderboardList = a_LeaderboardList.gameObject;
			}
			m_LastQueryFailed = false;
		}
	}

	[Serializable]
	private class TrophyLeaderboardsTabs
	{
		public UICheckbox m_IOSTab;
		public UICheckbox m_AndroidTab;
	}

	[Serializable]
	private class AlliesLeaderboardsTabs
	{
		public UICheckbox m_IOSTab;
		public UICheckbox m_AndroidTab;
	}

	protected override void Awake()
	{
		base.Awake();

		UIEventListener.Get(m_TrophyTabs.m_AndroidTab.gameObject).onClick += FilterButtonClicked;
		UIEventListener.Get(m_TrophyTabs.m_IOSTab.gameObject).onClick += FilterButtonClicked;

		UIEventListener.Get(m_AllyFilterTabs.m_AndroidTab.gameObject).onClick += FilterButtonClicked;
		UIEventListener.Get(m_AllyFilterTabs.m_IOSTab.gameObject).onClick += FilterButtonClicked;
		UIEventListener.Get(m_GameCenterButton.gameObject).onClick += OnGameCenterButtonClicked;

		// The slot numbers come from the enums' numeric values; any result outside 0..3 would
		// throw on the assignments below.
		int globalLeaderboardIndex = GetIndexForLeaderboard (LeaderboardList.ELeaderboardType.Global, LeaderboardInfo.EMode.Trophies);
		int allyLeaderboardIndex = GetIndexForLeaderboard (LeaderboardList.ELeaderboardType.Ally, LeaderboardInfo.EMode.Trophies);

		m_LeaderboardDetails = new LeaderboardDetails[4];
		m_LeaderboardDetails[globalLeaderboardIndex] = new LeaderboardDetails (RefreshLeaderboard, m_ScreenTitleTrophy, m_LeaderboardList);
		m_LeaderboardDetails[allyLeaderboardIndex] = new LeaderboardDetails (RefreshAllyLeaderboard, m_ScreenTitleTrophy, m_AllyLeaderboardList);
	}

	private void OnAuthenticationChanged(bool a_Authenticated)
	{
		UICommon.SetButtonEnabled(m_GameCenterButton.gameObject, a_Authenticated);
	}

	protected override void OnShown()
	{
		// Runs before the tab bars are set, so the list shown is chosen from the checkbox state
		// carried over from the last visit.
		TryRefresh();
		// The Android tab bar is always the visible one here, whatever the platform.
		m_IOSTabBar.SetActive(false);
		m_AndroidTabBar.SetActive(true);

		// The authentication event subscribed in OnEnable only reports changes, so the button is
		// synced to the current state here.
		OnAuthenticationChanged(GameCenterManager.IsAuthenticated);
	}

	private void CheckGuide()
	{
		if (TutorialUtils.AreGuidesEnabled() && 
				!Player.Get().IsGuideCompleted(Player.EGuides.Leaderboard))
		{
			// ShowGuide waits one frame before triggering the guide.
			StartCoroutine(ShowGuide());
		}
	}

	private IEnumerator ShowGuide()
	{
		yield return null;
		TutorialUtils.TriggerGuide(Player.EGuides.Leaderboard);
	}

	private void OnEnable()
	{
		GameCenterManager.AuthenticationChangedEvent += OnAuthenticationChanged;
	}

	private void OnDisable()
	{
		GameCenterManager.AuthenticationChangedEvent -= OnAuthenticationChanged;
	}

	private void FilterButtonClicked(GameObject a_Button)
	{
		TryRefresh();
	}

	/// <summary>
	/// Example: a query at t=10 sets the next allowed time to 40; a click at t=25 only re-shows the
	/// list, or the error panel if that query failed; a click at t=40 or later clears the failure
	/// flag and queries again.
	/// </summary>
	private void TryRefresh()
	{
		LeaderboardDetails currentLeaderboard = GetSelectedLeaderboardDetails ();

		bool outsideOfRefreshTime = VGTime.realtimeSinceStartup >= currentLeaderboard.m_NextRefreshAllowedTime;
		if (currentLeaderboard.m_LastQueryFailed && !outsideOfRefreshTime)
		{
			ShowErrorMessage ();
		}
		else
		{
			ShowLeaderboard (currentLeaderboard);

			if (outsideOfRefreshTime)
			{
				currentLeaderboard.m_LastQueryFailed = false;
				currentLeaderboard.m_NextRefreshAllowedTime = VGTime.realtimeSinceStartup + RefreshTime;
				currentLeaderboard.m_Refresh ();
			}
		}
	}

	private LeaderboardDetails GetSelectedLeaderboardDetails()
	{
		// The ally board is chosen if either ally tab is checked; otherwise the global board is
		// used.
		bool allyFilterTabsEnabled = m_AllyFilterTabs.m_IOSTab.isChecked || m_AllyFilterTabs.m_AndroidTab.isChecked;
		LeaderboardList.ELeaderboardType leaderboardType = allyFilterTabsEnabled ? LeaderboardList.ELeaderboardType.Ally : LeaderboardList.ELeaderboardType.Global;

		// Mode is fixed to trophies, so only the two filled slots of the table are ever selected.
		LeaderboardInfo.EMode filterMode = LeaderboardInfo.EMode.Trophies;

		return m_LeaderboardDetails [GetIndexForLeaderboard (leaderboardType, filterMode)];
	}

	private void ShowLeaderboard( LeaderboardDetails a_LeaderboardDetails )
	{
		SetTitle (a_LeaderboardDetails.m_ScreenTitle);

		a_LeaderboardDetails.m_LeaderboardList.SetActive (true);

		// Hides every other list so only the selected one stays visible.
		foreach (LeaderboardDetails details in m_LeaderboardDetails)
		{
			if (details != null && details != a_LeaderboardDetails && details.m_LeaderboardList != null)
			{
				details.m_LeaderboardList.SetActive (false);
			}
		}

		m_NoLeaderboard.SetActive(false);
	}

	private void ShowErrorMessage()
	{
		m_NoLeaderboard.SetActive (true);

		foreach (LeaderboardDetails details in m_LeaderboardDetails)
		{
			if (details != null && details.m_LeaderboardList != null)
			{
				details.m_LeaderboardList.SetActive (false);
			}
		}
	}

	private void RefreshLeaderboard()
	{
		WaitingScreen.SetActive(true);
	
		// The callback receives the entries, the indices of allies within them and the player's
		// own index, all passed straight to the list.
		ServerAPI.Get().GetLeaderboard(MaxLeaderboardEntries, (LeaderboardEntry[] a_Entries, int[] a_AllyIndices, int a_UserIndex) => 
		{
			m_LeaderboardList.Refresh(LeaderboardList.ELeaderboardType.Global, LeaderboardInfo.EMode.Trophies, a_Entries, a_AllyIndices, a_UserIndex);
				
			TrackLeaderboardRetrievedAnalyticsEvent("global_trophies");

			WaitingScreen.SetActive(false);

			CheckGuide();

		}, OnQueryFailure);
	}

	private void RefreshAllyLeaderboard()
	{
		WaitingScreen.SetActive(true);

		ServerAPI.Get().GetAllyLeaderboard((LeaderboardEntry[] a_Entries, int[] a_AllyIndices, int a_UserIndex) => 
		{
			// Ally entries are re-sorted here, and the player index is recomputed to point into
			// the sorted array.
			SortLeaderboard(a_Entries, ref a_UserIndex);
			m_AllyLeaderboardList.Refresh(LeaderboardList.ELeaderboardType.Ally, LeaderboardInfo.EMode.Trophies, a_Entries, a_AllyIndices, a_UserIndex);

			TrackLeaderboardRetrievedAnalyticsEvent("ally_trophies");

			WaitingScreen.SetActive(false);

			CheckGuide();

		}, OnQueryFailure);
	}

	private void OnQueryFailure(ServerAPI.EErrorCode a_ErrorCode)
	{
		// The flag goes on whichever leaderboard is selected when the failure arrives.
		LeaderboardDetails currentLeaderboard = GetSelectedLeaderboardDetails ();

		currentLeaderboard.m_LastQueryFailed = true;

		WaitingScreen.SetActive (false);
		ShowErrorMessage ();
	}

	private void SetTitle(string a_Title)
	{
		OwnerMenu.PlayerInfoBar.SetTitle(a_Title);
		// Title is also stored on the screen because MenuBase.UpdatePlayerInfoBar reads it when
		// this screen is shown again.
		Title = a_Title;
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();
	}

	void OnGameCenterButtonClicked(GameObject a_GameObject)
	{
		// Does nothing while not authenticated; the button is also disabled then through
		// OnAuthenticationChanged.
		if (GameCenterManager.IsAuthenticated)
			LeaderboardUtils.ShowLeaderboard();
	}

	private void SortLeaderboard(LeaderboardEntry[] a_Entries, ref int a_PlayerIndex)
	{
		// Sorts in place, highest score first; equal scores put the higher Rank value first.
		Array.Sort(a_Entries, SortingCriteria);

		// A negative index is kept as is. Otherwise the player is found again by matching names,
		// and the result is -1 if no entry matches.
		if (a_PlayerIndex >= 0)
		{
			a_PlayerIndex = Array.FindIndex(a_Entries, (LeaderboardEntry a_Entry) =>
			{
				return Player.Get().Name == a_Entry.UserName;
			});
		}
	}

	private int SortingCriteria(LeaderboardEntry a_Left, LeaderboardEntry a_Right)
	{
		if(a_Right.Score != a_Left.Score)
		{
			// Example: left score 300 and right score 500 gives 200, so right sorts first; with
			// equal scores, left Rank 5 and right Rank 2 gives -3, so left sorts first.
			return a_Right.Score - a_Left.Score;
		}
		return a_Right.Rank - a_Left.Rank;
	}

	/// <summary>
	/// Example: type 1 with mode 0 gives slot 2; with two modes per type each pair gets its own
	/// slot.
	/// </summary>
	private int GetIndexForLeaderboard(LeaderboardList.ELeaderboardType a_Type, LeaderboardInfo.EMode a_Mode)
	{
		int type = (int)a_Type;
		int mode = (int)a_Mode;

		return (type * 2) + mode;
	}

	private void TrackLeaderboardRetrievedAnalyticsEvent(string a_LeaderboardID)
	{
		// One event per successful query, carrying "global_trophies" or "ally_trophies" as the
		// leaderboard id.
		AnalyticsManager.Get().Track("om_leaderboard", new Dictionary<string, string>
		{
			{"leaderboard_id", a_LeaderboardID}
		});
	}
}
