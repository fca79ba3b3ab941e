/*
 * Large header style for the attached UILabel. ApplyStyle uses the common font path and sets a
 * near-white colour, a 36 by 36 scale and a shadow at 70 percent black offset 4 by 4.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KomikaHeaderBig : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 1.0f, 0.98f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(36, 36, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.7f);
	private Vector2				m_LabelEffectSize	= new Vector2(4, 4);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			LabelComponent.font 				= StyleFunctions.GetFontAtPath(m_LabelFont);
			LabelComponent.color 				= m_LabelColor;
			// Assigning localScale here overrides any scale set on the object in the scene.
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
