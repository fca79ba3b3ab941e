/*
 * Shows the player's recent raid results newest first along with attack and defence win and loss
 * counts, refreshing both each time the screen is shown. Awake blanks the count placeholders so no
 * stale text appears before the first refresh, and the combat log guide is triggered on the first
 * view when guides are enabled.
 */
using UnityEngine;

public sealed class StatsScreen : ScreenBase 
{
	[SerializeField] private DefenseResultInfo[] m_Elements;
	[SerializeField] private GameObject[] m_ElementBackgrounds;

	[SerializeField] private UILabel m_LabelAttackWins;
	[SerializeField] private UILabel m_LabelDefenseWins;
	[SerializeField] private UILabel m_LabelAttackLosses;
	[SerializeField] private UILabel m_LabelDefenseLosses;

	[SerializeField] private Color m_LostColor;

	
	protected override void Awake()
	{
		base.Awake();
		ClearWinLoseStats();
	}

	protected override void OnShown()
	{
		UpdateDefenseResults();
		UpdateWinLoseStats();

		if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.CombatLog))
		{
			TutorialUtils.TriggerGuide(Player.EGuides.CombatLog);
		}
	}

	private void UpdateDefenseResults()
	{
		var results = Player.Get().Data.m_RecentRaids;
		// With 7 results and 5 elements this is 6, so elements 0 to 4 show results 6 down to 2.
		int resultToShowIdx = results.Length - 1;

		// Only as many elements as there are results get filled; m_ElementBackgrounds must be at
		// least as long as m_Elements, since the next loop indexes it up to that length.
		int length = Mathf.Min(results.Length, m_Elements.Length);
		for(int i = 0; i < length; ++i)
		{
			m_Elements[i].SetResult(results[resultToShowIdx - i]);
		}

		for(int i = 0; i < m_Elements.Length; ++i)
		{
			// Elements past the available results are cleared and their backgrounds hidden, so an
			// empty raid list leaves every element blank.
			if(i >= results.Length)
			{
				m_Elements[i].Clear();
			}

			m_ElementBackgrounds[i].SetActive(i < results.Length);
		}
	}

	private void UpdateWinLoseStats()
	{
		PlayerData data = Player.Get().Data;

		ReplaceKeyInLabel(m_LabelAttackWins,  "Replace_NumWins",   data.m_NumPVPAttacksWon.ToString());
		ReplaceKeyInLabel(m_LabelDefenseWins, "Replace_NumWins",   data.m_NumDefendedWon.ToString());

		ReplaceKeyInLabel(m_LabelAttackLosses,  "Replace_NumLosses", data.m_NumPVPAttacksLost.ToString());
		ReplaceKeyInLabel(m_LabelDefenseLosses, "Replace_NumLosses", data.m_NumDefendedLost.ToString());
	}

	private void ClearWinLoseStats()
	{
		ReplaceKeyInLabel(m_LabelAttackWins,  "Replace_NumWins", string.Empty);
		ReplaceKeyInLabel(m_LabelDefenseWins, "Replace_NumWins", string.Empty);

		ReplaceKeyInLabel(m_LabelAttackLosses,  "Replace_NumLosses", string.Empty);
		ReplaceKeyInLabel(m_LabelDefenseLosses, "Replace_NumLosses", string.Empty);
	}

	private void ReplaceKeyInLabel(UILabel a_Label, string a_KeyToReplace, string a_RepacementText)
	{
		// A missing label is skipped; otherwise its placeholder is replaced and the label is
		// switched on.
		if(a_Label != null)
		{
			a_Label.localize.ReplacekeyWithString(a_KeyToReplace, a_RepacementText);
			a_Label.enabled = true;
		}
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();
	}
}
