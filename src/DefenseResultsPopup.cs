using System;
using UnityEngine;

/// <summary>
/// Summary of the raids on the player's base since the last visit: defences won and lost, credits and
/// trophies taken.
/// </summary>
public class DefenseResultsPopup : Popup
{
	[SerializeField]
	private UILabel m_WinsLabel;

	[SerializeField]
	private UILabel m_LossesLabel;

	[SerializeField]
	private UILabel m_CreditsLabel;

	[SerializeField]
	private UILabel m_TrophiesLabel;

	[SerializeField]
	private GameObject m_OkButton;

	[SerializeField]
	private Animation m_PlopAnimation;

	private Action m_OnClosed;

	protected override GameObject BackButton { get { return m_OkButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick += OnOkClicked;
		base.Awake();
	}

	/// <summary>Shows the player's recent defence results; a_OnClosed runs once the popup has closed.</summary>
	public void Activate(Action a_OnClosed)
	{
		Show();
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}
		m_OnClosed = a_OnClosed;

		PlayerData data = Player.Get().Data;
		m_WinsLabel.localize.ReplacekeyWithString("Replace_NumWins", data.m_RecentWins.ToString());
		m_LossesLabel.localize.ReplacekeyWithString("Replace_NumLosses", data.m_RecentLosses.ToString());
		m_CreditsLabel.localize.ReplacekeyWithString("Replace_Credits", data.m_RecentCredits.ToString("N0"));
		m_TrophiesLabel.localize.ReplacekeyWithString("Replace_Value", data.m_RecentTrophies.ToString());
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_OnClosed = null;
	}

	protected override void OnBackPressed()
	{
		// Copied first: Deactivate clears it.
		Action onClosed = m_OnClosed;
		Deactivate();
		Utils.SafeCall(onClosed);
	}

	private void OnOkClicked(GameObject a_Button)
	{
		OnBackPressed();
	}
}
