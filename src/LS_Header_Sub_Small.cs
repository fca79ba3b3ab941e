/*
 * Smaller variant of the grey sub-header. ApplyStyle gives the attached UILabel the same font
 * path, colour and 2 by 2 shadow, but a 22 by 22 scale instead of 28.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Header_Sub_Small : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(0.9f, 0.9f, 0.9f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(22, 22, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2				m_LabelEffectSize	= new Vector2(2, 2);		
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			LabelComponent.color 				= m_LabelColor;
			// Z stays 1, so only width and height grow. Equal x and y keep the glyph proportions,
			// for example 22 by 22 scales both axes alike.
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
