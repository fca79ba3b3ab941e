/*
 * Sub-header style for the attached UILabel. It takes the same steps as the other label styles,
 * but uses a 28 by 28 scale, light grey text (0.9 on each colour channel) and an 80 percent black
 * shadow offset 2 by 2.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Header_Sub : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(0.9f, 0.9f, 0.9f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(28, 28, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2				m_LabelEffectSize	= new Vector2(2, 2);		
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			// The font is looked up by path on every ApplyStyle call rather than cached in a
			// field, so repeated calls repeat the lookup.
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			LabelComponent.color 				= m_LabelColor;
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
