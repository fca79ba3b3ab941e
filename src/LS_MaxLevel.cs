/*
 * Styles the attached UILabel with its own font path and a green colour (red 0.34, green 0.46,
 * blue 0.24). It also sets a 36 by 36 scale and an opaque black shadow offset 3 by 3.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_MaxLevel : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Impact_numbers";
	private Color				m_LabelColor 		= new Color(0.34f, 0.46f, 0.24f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(36, 36, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 1.0f);
	private Vector2				m_LabelEffectSize	= new Vector2(3, 3);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			LabelComponent.color 				= m_LabelColor;
			// The small variant writes 26 here instead of 36, so which of the two components is
			// attached decides the label size.
			LabelComponent.transform.localScale = m_LabelScale;
			LabelComponent.effectStyle 			= m_LabelEffect;
			LabelComponent.effectColor 			= m_LabelEffectColor;
			LabelComponent.effectDistance 		= m_LabelEffectSize;
		}
		else
		{
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
		}
	}	
}
