/*
 * Styles this object's label with the Impact_numbers font, near-white, a 52 by 52 scale and effect
 * style None.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Numbers_playerLevel : ElementStyle
{
	/// <summary>
	/// The dark gray effect color and 3 by 3 distance below are still assigned, together with this
	/// None effect, on every ApplyStyle call.
	/// </summary>
	private UILabel.Effect m_LabelEffect = UILabel.Effect.None;
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	/// <summary>
	/// Protected, like the scale, so a derived class may change it; alpha 1.0 keeps the text
	/// opaque.
	/// </summary>
	protected Color m_LabelColor = new Color(1.0f, 1f, 0.98f, 1.0f);
	protected Vector3 m_LabelScale = new Vector3(52.0f, 52.0f, 1.0f);
	private Color m_LabelEffectColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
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
