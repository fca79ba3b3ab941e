using System;
using UnityEngine;

/// <summary>
/// One row of the combat log: who raided the player's base, with what squad, how far they got and what
/// they took.
/// </summary>
public class DefenseResultInfo : MonoBehaviour
{
	[SerializeField]
	private UILabel m_NameLabel;

	/// <summary>Shows the rank through its "Replace_AllyRank" placeholder.</summary>
	[SerializeField]
	private UILabel m_RankLabel;

	[SerializeField]
	private MedalItem m_Medal;

	[SerializeField]
	private UILabel m_CreditsLabel;

	[SerializeField]
	private UILabel m_TrophiesLabel;

	[SerializeField]
	private UISprite[] m_UnitIcons;

	[SerializeField]
	private UILabel[] m_UnitLevelLabels;

	/// <summary>One node per district, shown when the raider reached that district.</summary>
	[SerializeField]
	private GameObject[] m_DistrictReachedNodes;

	/// <summary>Shown when the raider gave up before reaching any district.</summary>
	[SerializeField]
	private GameObject m_ForfeitNode;

	/// <summary>Everything of the row that Clear hides.</summary>
	[SerializeField]
	private GameObject m_Content;

	public void SetResult(RecentRaidResult a_Result)
	{
		if (m_Content != null)
		{
			m_Content.SetActive(true);
		}
		m_NameLabel.text = UICommon.FormatForLabel(a_Result.Name, m_NameLabel);
		m_RankLabel.localize.ReplacekeyWithString("Replace_AllyRank", a_Result.Rank.ToString());
		m_Medal.SetMedal((EMedalType)a_Result.Medal);
		m_CreditsLabel.text = a_Result.Credits.ToString("N0");
		m_TrophiesLabel.text = a_Result.Trophies.ToString();

		int numUnits = Math.Min(Math.Min(m_UnitIcons.Length, m_UnitLevelLabels.Length), BaseEditorFunctions.NumSquadSlots);
		for (int index = 0; index < numUnits; ++index)
		{
			int unitClass = a_Result.Squad.GetUnitClass(index);
			m_UnitIcons[index].spriteName = GameData.Classes[unitClass].GetRarityIcon(a_Result.Squad.GetUnitRarity(index));
			m_UnitLevelLabels[index].text = a_Result.Squad.GetUnitLevel(index).ToString();
		}

		bool isForfeit = a_Result.IsForfeit();
		for (int index = 0; index < m_DistrictReachedNodes.Length; ++index)
		{
			bool reached = !isForfeit && index < a_Result.Districts.Length
				&& a_Result.Districts[index].RouteTaken != DistrictAttackInfo.ERoute.NotReached;
			m_DistrictReachedNodes[index].SetActive(reached);
		}
		if (m_ForfeitNode != null)
		{
			m_ForfeitNode.SetActive(isForfeit);
		}
	}

	/// <summary>Empties the row for a slot with no raid.</summary>
	public void Clear()
	{
		if (m_Content != null)
		{
			m_Content.SetActive(false);
		}
		m_NameLabel.text = string.Empty;
		m_CreditsLabel.text = string.Empty;
		m_TrophiesLabel.text = string.Empty;
		foreach (UILabel label in m_UnitLevelLabels)
		{
			label.text = string.Empty;
		}
		foreach (GameObject node in m_DistrictReachedNodes)
		{
			node.SetActive(false);
		}
		if (m_ForfeitNode != null)
		{
			m_ForfeitNode.SetActive(false);
		}
	}
}
