/*
 * Shows one matchmaking opponent using either a found-opponent node or a no-opponent node. The
 * found node shows the name, rank, trophies, potential credits and up to three unit icons with
 * levels. Awake starts in the no-opponent state, filled with empty values and a dummy squad.
 * SetOpponent stores the opponent before handing it to the base UserInfo, and the Refresh override
 * fills the labels from that stored opponent.
 */
using System;

using UnityEngine;

public sealed class OpponentInfo : UserInfo
{
	[SerializeField]
	private UILabel m_OpponentName;
	
	[SerializeField]
	private UILabel m_OpponentRank;
	
	[SerializeField]
	private UILabel m_OpponentTrophies;
	
	[SerializeField]
	private UILabel m_OpponentCredits;
	
	[SerializeField]
	private UILabel[] m_OpponentUnitLabels;
	
	[SerializeField]
	private UISprite[] m_OpponentUnitIcons;
	
	[SerializeField]
	private Collider m_AbilityBonusInfoButton;
	
	[SerializeField]
	private GameObject m_FoundOpponentNode;
	
	[SerializeField]
	private GameObject m_FoundNoOpponentNode;
	
	private Opponent m_TargetOpponent;
	
	public void Awake()
	{
		this.SetOpponentFound(false);
		this.SetOpponentInfo(string.Empty, 0, 0, 0, PackedRaidSquad.CreateDummySquad());
	}
	
	public void SetOpponent(Opponent a_Opponent)
	{
		m_TargetOpponent = a_Opponent;
		
		this.SetUser(a_Opponent);
	}
	
	public override void Clear()
	{
		base.Clear();
		
		SetOpponentFound(false);
	}
	
	protected override void Refresh()
	{
		base.Refresh();
		
		if (m_TargetOpponent != null)
		{
			this.SetOpponentFound(true);
			
			// With no stored opponent, the else branch switches to the no-opponent node and leaves
			// the previous labels in place.
			SetOpponentInfo(m_TargetOpponent.UserName, m_TargetOpponent.Rank, m_TargetOpponent.Trophies, m_TargetOpponent.AvailableCredits, m_TargetOpponent.Squad);
		}
		else
		{
			this.SetOpponentFound(false);
		}
	}
	
	private void SetOpponentFound(bool a_Found)
	{
		m_FoundOpponentNode.SetActive(a_Found);
		m_FoundNoOpponentNode.SetActive(!a_Found);
	}
	
	private void SetOpponentInfo(string a_UserName, int a_Rank, int a_Trophies, int a_PotentialCredits, PackedRaidSquad a_Squad)
	{
		SetLabel(m_OpponentName, a_UserName);
		SetLabel(m_OpponentRank, "Replace_AllyRank", a_Rank.ToString());
		SetLabel(m_OpponentTrophies, "Label_Trophies", a_Trophies.ToString());
		// N0 formats with group separators and no decimals, so 12500 shows as 12,500 under a
		// culture that groups with commas.
		SetLabel(m_OpponentCredits, a_PotentialCredits.ToString("N0"));
		
		// The slot count is the smallest of the two array lengths and 3, so 2 icons and 4 labels
		// give 2 slots.
		int numUnits = Math.Min(Math.Min(m_OpponentUnitIcons.Length, m_OpponentUnitLabels.Length), 3);
		
		for (int index = 0; index < numUnits; ++index)
		{
			if (this.m_OpponentUnitIcons[index] != null)
			{
				int unitClass = a_Squad.GetUnitClass(index);
				
				this.m_OpponentUnitIcons[index].spriteName = GameData.Classes[unitClass].GetRarityIcon(a_Squad.GetUnitRarity(index));
				this.m_OpponentUnitIcons[index].MakePixelPerfect();
				UICommon.SetWidgetVisible(this.m_OpponentUnitIcons[index], true);
			}
			
			SetLabel(this.m_OpponentUnitLabels[index], a_Squad.GetUnitLevel(index).ToString());
		}
	}
	
	private static void SetLabel(UILabel a_Label, string a_LabelContent)
	{
		if (a_Label != null)
		{
			UICommon.SetWidgetVisible(a_Label, true);
			a_Label.text = UICommon.FormatForLabel(a_LabelContent, a_Label);
		}
	}
	
	/// <summary>
	/// Unlike the two-argument overload, this fills a token in the label's localised text instead
	/// of setting the text directly.
	/// </summary>
	private static void SetLabel(UILabel a_Label, string a_ReplaceString, string a_LabelContent)
	{
		if (a_Label != null)
		{
			UICommon.SetWidgetVisible(a_Label, true);
			a_Label.localize.ReplacekeyWithString(a_ReplaceString, a_LabelContent);
		}
	}
}
