/*
 * Styles the attached UILabel with its own font path and a 52 by 52 scale. Unlike the other styles
 * here, the near-white colour field is protected, so a subclass can change it before ApplyStyle
 * copies it to the label.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KnowYourProduct_PlayerRank : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/KYP_numbers";
	protected Color				m_LabelColor 		= new Color(1.0f, 1.0f, 0.98f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(52, 52, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.None;
	private Color				m_LabelEffectColor 	= new Color(0.1f, 0.1f, 0.1f, 1.0f);
	private Vector2				m_LabelEffectSize	= new Vector2(3, 3);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			// The label receives whatever m_LabelColor holds at the moment of this call, so a
			// subclass must change it before calling ApplyStyle.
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
