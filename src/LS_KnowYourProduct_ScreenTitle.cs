/*
 * Screen title style for the attached UILabel. ApplyStyle writes the same 33 by 33 scale and red
 * 1, green 0.8, blue 0 colour as the large header style, but with the effect style None instead of
 * a shadow.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KnowYourProduct_ScreenTitle : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 0.8f, 0.0f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(33, 33, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.None;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.6f);
	private Vector2				m_LabelEffectSize	= new Vector2(10, 10);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			LabelComponent.color 				= m_LabelColor;
			// localScale is replaced, not multiplied, so calling ApplyStyle repeatedly always ends
			// at 33 by 33 by 1.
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
