/*
 * Styles this object's label with the Impact_numbers font, pale yellow, a 32 by 32 scale and a
 * black shadow at 0.9 alpha, offset 2 by 2.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Numbers_General : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1.0f, 0.92f, 0.5f, 1.0f);
	protected Vector3 m_LabelScale = new Vector3(32, 32, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.9f);
	private Vector2 m_LabelEffectSize = new Vector2(2.0f, 2.0f);

	public override void ApplyStyle()
	{
		// Looks only on this GameObject, where [RequireComponent] expects the UILabel. If the
		// label is missing, the style is skipped and an error is logged with this component as
		// context.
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
