/*
 * A hub screen whose buttons each open another screen through the menu singleton, with Back
 * returning to the previous screen. Awake hides every debug button and attaches no handlers to
 * them.
 */
using UnityEngine;

public class ManagePlayerScreen : ScreenBase
{
	[SerializeField]
	private GameObject m_LeaderboardsButton;
	[SerializeField]
	private GameObject m_AlliesButton;
	[SerializeField]
	private GameObject m_StatisticsButton;
	[SerializeField]
	private GameObject m_HelpButton;
	[SerializeField]
	private GameObject m_OptionsButton;

	[SerializeField]
	private GameObject m_DebugResetButton;
	[SerializeField]
	private GameObject m_DebugAddCurrencyButton;
	[SerializeField]
	private GameObject m_DebugAddRankButton;
	[SerializeField]
	private GameObject m_DebugCompleteAllChallengesButton;
	[SerializeField]
	private GameObject m_DebugResetAllChallengesButton;

	protected override void Awake()
	{
		base.Awake();

		UIEventListener.Get(m_LeaderboardsButton).onClick += delegate (GameObject button)
		{
			OpenScreen<LeaderboardsScreen>();
		};

		UIEventListener.Get(m_AlliesButton).onClick += delegate (GameObject button)
		{
			OpenScreen<AlliesScreen>();
		};

		UIEventListener.Get(m_StatisticsButton).onClick += delegate (GameObject button)
		{
			OpenScreen<StatsScreen>();
		};

		UIEventListener.Get(m_HelpButton).onClick += delegate (GameObject button)
		{
			OpenScreen<HelpScreen>();
		};

		UIEventListener.Get(m_OptionsButton).onClick += delegate (GameObject button)
		{
			OpenScreen<OptionsScreen>();
		};

		// The debug buttons are always hidden here, and no click handlers are attached to them.
		m_DebugResetButton.SetActive(false);
		m_DebugAddCurrencyButton.SetActive(false);
		m_DebugAddRankButton.SetActive(false);
		m_DebugCompleteAllChallengesButton.SetActive(false);
		m_DebugResetAllChallengesButton.SetActive(false);
	}

	/// <summary>
	/// Empty; the provider argument is ignored.
	/// </summary>
	public void Initialise(BaseEditor.BaseUpdateProvider a_BaseUpdateProvider)
	{
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();
	}

	private void OpenScreen<T>() where T : ScreenBase
	{
		// Goes through the static menu instance rather than OwnerMenu. If no screen of type T is
		// registered, GetScreen returns null and GoToScreen does nothing.
		MenuBase.GetInstance().GoToScreen<T>();
	}
}
