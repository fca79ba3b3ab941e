/*
 * Styles the UILabel on this object: Impact_numbers font, light cyan, 52 by 52 scale, no effect.
 * ApplyStyle writes all six settings on each call, replacing whatever the label had.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_Numbers_ChallengeRewardAmount : ElementStyle
{
	private UILabel.Effect m_LabelEffect = UILabel.Effect.None;
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	/// <summary>
	/// Protected, like the scale, so a derived class can read or replace it; the other fields are
	/// private.
	/// </summary>
	protected Color m_LabelColor = new Color(0.3f, 0.9f, 1.0f, 1.0f);
	protected Vector3 m_LabelScale = new Vector3(52.0f, 52.0f, 1.0f);
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
	private Vector2 m_LabelEffectSize = new Vector2(3.0f, 3.0f);

	public override void ApplyStyle()
	{
		UILabel l_Label = transform.GetComponent<UILabel>();
		if (l_Label != null)
		{	
			//Font.
			l_Label.font = StyleFunctions.GetFontAtPath(m_LabelFont);
			//Color.
			l_Label.color = m_LabelColor;
			//Scale.
			l_Label.transform.localScale = m_LabelScale;
			//Effect
			l_Label.effectStyle = m_LabelEffect;
			//Effect color.
			l_Label.effectColor = m_LabelEffectColor;
			//Effect size.
			l_Label.effectDistance = m_LabelEffectSize;
		}
		else
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
	}
}
