/*
 * Matches the grey sub-header style except for the text colour. ApplyStyle writes red 1, green
 * 0.29, blue 0.13 at full alpha onto the attached UILabel, along with a 28 by 28 scale and a 2 by
 * 2 black shadow.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Header_Sub_Red : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 0.29f, 0.13f, 1.0f);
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
			// Whatever StyleFunctions returns for the path is assigned as is; this method does no
			// check of its own on the font.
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
