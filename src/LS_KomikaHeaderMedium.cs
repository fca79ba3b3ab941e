/*
 * Medium header style. ApplyStyle sets the attached UILabel to colour red 1, green 0.8, blue 0, a
 * 28 by 28 scale and a 4 by 4 shadow of half-opacity black, using the common font path.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KomikaHeaderMedium : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 0.8f, 0.0f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(28, 28, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.5f);
	private Vector2				m_LabelEffectSize	= new Vector2(4, 4);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		// If the UILabel is absent, the error names this component as context and the method
		// returns without changes.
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
