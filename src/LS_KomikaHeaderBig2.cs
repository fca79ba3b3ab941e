/*
 * Variant of the 36 by 36 header style. ApplyStyle gives the attached UILabel colour red 1, green
 * 0.8, blue 0 and a 2 by 2 shadow at 80 percent black, where the other variant uses near-white
 * text and a 4 by 4 shadow at 70 percent.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KomikaHeaderBig2 : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 0.8f, 0.0f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(36, 36, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2				m_LabelEffectSize	= new Vector2(2, 2);	
		
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			// The font is fetched from StyleFunctions each time ApplyStyle runs, so the label gets
			// whatever that helper returns for the path at that moment.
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
