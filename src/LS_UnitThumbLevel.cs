/*
 * Styles the attached UILabel like the 36 scale green level style, but with white text. It uses
 * the same font path, a 36 by 36 scale and an opaque black shadow offset 3 by 3.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_UnitThumbLevel : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Impact_numbers";
	private Color				m_LabelColor 		= Color.white;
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
			LabelComponent.transform.localScale = m_LabelScale;
			LabelComponent.effectStyle 			= m_LabelEffect;
			LabelComponent.effectColor 			= m_LabelEffectColor;
			LabelComponent.effectDistance 		= m_LabelEffectSize;
		}
		else
		{
			// Only logs when the label is missing. Because of RequireComponent, this is reached
			// only if the UILabel has been taken off.
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
		}
	}	
}
