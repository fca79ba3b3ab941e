/*
 * Styles this object's label with the Impact_numbers font, a warm near-white 1/1/0.95 at 0.96
 * alpha, a 24 by 24 scale and a black shadow at 0.8 alpha, offset 2 by 2.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_Numbers_Stats_Small : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1.0f, 1.0f, 0.95f, 0.96f);
	protected Vector3 m_LabelScale = new Vector3(24.0f, 24f, 1.0f);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2 m_LabelEffectSize = new Vector2(2.0f, 2.0f);
	
	/// <summary>
	/// Each call copies the fixed field values onto the label's font, color, transform scale and
	/// effect settings, overwriting the values it had.
	/// </summary>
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
