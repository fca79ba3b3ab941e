/*
 * Uses the same colour, font path and 3 by 3 opaque black shadow as the 36 scale variant.
 * ApplyStyle writes a 26 by 26 scale onto the attached UILabel instead.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_MaxLevel_Small : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Impact_numbers";
	private Color				m_LabelColor 		= new Color(0.34f, 0.46f, 0.24f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(26, 26, 1);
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
			// Overwrites the transform's local scale outright, so a scale set in the scene editor
			// is lost once this runs.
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
