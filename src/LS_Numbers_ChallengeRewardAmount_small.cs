/*
 * Same styling as the large reward amount but at 28 by 28 scale: Impact_numbers font, light cyan,
 * no effect. Each ApplyStyle call overwrites the label's font, color, scale and effect settings.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_Numbers_ChallengeRewardAmount_small : ElementStyle
{
	private UILabel.Effect m_LabelEffect = UILabel.Effect.None;
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	protected Color m_LabelColor = new Color(0.3f, 0.9f, 1.0f, 1.0f);
	/// <summary>
	/// Scale is written to the label's transform, so it replaces any scale the object had; here
	/// that is 28 by 28, with z kept at 1.
	/// </summary>
	protected Vector3 m_LabelScale = new Vector3(28.0f, 28.0f, 1.0f);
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
