/*
 * Styles this object's label with the Impact_numbers font, white, a 36 by 36 scale and a black
 * shadow at 0.7 alpha, offset 2 by 2.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_Numbers_Score : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	/// <summary>
	/// Each channel is 255/255 = 1.0, so the color is opaque white.
	/// </summary>
	private Color m_LabelColor = new Color(255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f);
	protected Vector3 m_LabelScale = new Vector3(36, 36, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.7f);
	private Vector2 m_LabelEffectSize = new Vector2(2.0f, 2.0f);

	public override void ApplyStyle()
	{
		// If the font resource fails to load, GetFontAtPath logs and returns null, and that null
		// is still assigned as the label's font.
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
