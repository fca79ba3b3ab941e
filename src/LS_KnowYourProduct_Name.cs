/*
 * Gives the attached UILabel a plain look: ApplyStyle writes a near-white colour and a 22 by 22
 * scale with the effect style None. A 10 by 10 effect distance at 60 percent black is still
 * written to the label.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KnowYourProduct_Name : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 1.0f, 0.96f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(22, 22, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.None;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.6f);
	private Vector2				m_LabelEffectSize	= new Vector2(10, 10);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		if (LabelComponent != null) 
		{
			// All six properties are written on each call, so any value set on the label by hand
			// in the editor is replaced.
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
