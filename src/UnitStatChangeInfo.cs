/*
 * Shows previewed attack and defense changes with a unit-points slider. A change label is hidden
 * and left untinted when its difference is zero.
 */
using UnityEngine;

public class UnitStatChangeInfo : MonoBehaviour
{
	public void UpdateValues(int a_AttackFeedforward, int a_DefenseFeedforward, float a_UnitPointsNormalized)
	{
		// The differences go in as plain ToString values: 3 becomes "3" and -2 becomes "-2", with
		// no sign added for positive values.
		m_AttackFeedforwardLabel.localize.ReplacekeyWithString("Replace_DiffAttack", a_AttackFeedforward.ToString());
		m_DefenseFeedforwardLabel.localize.ReplacekeyWithString("Replace_DiffDefense", a_DefenseFeedforward.ToString());
		// The slider takes the normalized value unchanged.
		m_UnitPointsSlider.sliderValue = a_UnitPointsNormalized;

		// A zero difference hides the label, and the same flag tells UICommon.UpdateColor whether
		// to apply the feed-forward colour.
		bool l_AttackVisible = (a_AttackFeedforward != 0);
		m_AttackFeedforwardLabel.gameObject.SetActive(l_AttackVisible);
		UICommon.UpdateColor(m_AttackFeedforwardLabel, ElementStyle.StatsFeedForwardColor, l_AttackVisible);

		bool l_DefenseVisible = (a_DefenseFeedforward != 0);
		m_DefenseFeedforwardLabel.gameObject.SetActive(l_DefenseVisible);
		UICommon.UpdateColor(m_DefenseFeedforwardLabel, ElementStyle.StatsFeedForwardColor, l_DefenseVisible);
	}

    void Awake()
	{
	}
	
	/// <summary>
	/// Switches both labels and the slider together, whatever UpdateValues last decided.
	/// </summary>
	public void SetWidgetsVisible(bool a_Visible)
	{
		UICommon.SetWidgetVisible(m_AttackFeedforwardLabel, a_Visible);
		UICommon.SetWidgetVisible(m_DefenseFeedforwardLabel, a_Visible);
		m_UnitPointsSlider.gameObject.SetActive(a_Visible);
	}

#pragma warning disable 0649

	[SerializeField] UILabel m_AttackFeedforwardLabel = null;
	[SerializeField] UILabel m_DefenseFeedforwardLabel = null;	
	[SerializeField] UISlider m_UnitPointsSlider = null;

#pragma warning restore 0649


}
