/*
 * Base for the player variant below. ApplyStyle writes colour red 0.98, green 0.96, blue 0.8, a 28
 * by 28 scale and the effect style None onto the attached UILabel. Only the scale field is visible
 * to subclasses.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KomikaHeaderMediumLight : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(0.98f, 0.96f, 0.8f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(28, 28, 1);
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
			// Subclasses inherit this method unchanged, so any colour they set on the label before
			// it runs is replaced by m_LabelColor.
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
