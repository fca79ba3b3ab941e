/*
 * Styles a large figure on the attached UILabel. ApplyStyle sets the font by path, a near-white
 * colour, a 48 by 48 scale and the effect style None. It still writes a 10 by 10 effect distance
 * at 60 percent black to the label.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KnowYourProduct_PlayerLevel : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 1.0f, 0.96f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(48, 48, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.None;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.6f);
	private Vector2				m_LabelEffectSize	= new Vector2(10, 10);		
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		// A missing label is only logged, and the method still returns normally. Callers therefore
		// cannot tell from this void method whether styling happened.
		if (LabelComponent != null) 
		{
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
