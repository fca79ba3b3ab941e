/*
 * Styles the attached UILabel for small text: white colour, a 16 by 16 scale and a black shadow at
 * 80 percent alpha. The shadow offset is 3 by 3, wider than the 2 by 2 used by the header styles.
 */
using UnityEngine;

// Font is Kingthing

[RequireComponent(typeof(UILabel))]
public class LS_KingThing_TextSmall : ElementStyle
{
	// Variables
	private string				m_LabelFont 		= "UI/Fonts/Kingthing";
	private Color				m_LabelColor 		= Color.white;
	protected Vector3			m_LabelScale 		= new Vector3(16, 16, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2				m_LabelEffectSize	= new Vector2(3, 3);	
	// Label Functions
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			LabelComponent.color 				= m_LabelColor;
			// With a scale of 16, the label's transform and any children under it are scaled 16
			// times on x and y.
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
