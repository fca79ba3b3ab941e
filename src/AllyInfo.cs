/*
 * Displays an ally's name, rank and assisting unit, building on the UserInfo display. SetAlly
 * stores the ally, updates or clears the unit view, then passes the ally to SetUser. Refresh,
 * overridden from UserInfo, reads the stored ally without a null check, so it relies on SetAlly
 * having stored one first. Clear empties the unit view and hides both labels.
 */
using UnityEngine;

public sealed class AllyInfo : UserInfo
{
	[SerializeField]
	UILabel m_UserName;

	[SerializeField]
	UILabel m_UserRank;

	[SerializeField]
	UnitInfo m_UnitInfo;

	[SerializeField]
	Animation m_HighlightAnimation;
	
	[SerializeField]
	UITweenTargetColor[] m_HighlightTweenColors;

	Ally m_TargetUser;

	/// <summary>
	/// Each colour tween plays forward, and its completion callback plays it back again, so the
	/// highlight rises and then falls.
	/// </summary>
	public void PlayHighlightAnimation()
	{
		if (m_HighlightAnimation != null)
		{
			m_HighlightAnimation.Play();
		}

		foreach (UITweenTargetColor tweener in m_HighlightTweenColors)
		{
			tweener.Play(true, () =>
			{
				tweener.Play(false);
			});
		}
	}

	public void SetAlly(Ally a_User)
	{
		m_TargetUser = a_User;

		// m_UnitInfo is optional. A null ally, or one with no assisting unit, leaves the unit view
		// cleared.
		if (m_UnitInfo != null)
		{
			if (m_TargetUser != null && m_TargetUser.AssistingUnit != null)
			{
				m_UnitInfo.SetUnit(m_TargetUser.AssistingUnit);
			}
			else
			{
				m_UnitInfo.ClearUnit();
			}
		}

		// Call to refresh statistics
		SetUser(a_User);
	}

	public override void Clear()
	{
		base.Clear();

		if (m_UnitInfo != null)
		{
			m_UnitInfo.ClearUnit();
		}

		UICommon.SetWidgetVisible(m_UserName, false);
		UICommon.SetWidgetVisible(m_UserRank, false);
	}

	public void ShowUnitIcons(bool a_Show)
	{
		m_UnitInfo.ShowIcons(a_Show);
	}

	protected override void Refresh()
	{
		base.Refresh();

		// Unlike SetAlly, a missing assisting unit does not clear the view here; it keeps whatever
		// was shown before.
		if (m_UnitInfo != null && m_TargetUser.AssistingUnit != null)
		{
			m_UnitInfo.SetUnit(m_TargetUser.AssistingUnit);
		}

		if (m_UserName != null)
		{
			UICommon.SetWidgetVisible(m_UserName, true);
			m_UserName.text = UICommon.FormatForLabel(m_TargetUser.Name, m_UserName);
		}
		if (m_UserRank != null)
		{
			UICommon.SetWidgetVisible(m_UserRank, true);
			// The rank is inserted into the label's localized text in place of the
			// "Replace_UserRank" key.
			m_UserRank.localize.ReplacekeyWithString("Replace_UserRank", m_TargetUser.Rank.ToString());
		}
	}
}
