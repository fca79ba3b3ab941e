/*
 * Styles the UILabel on the same GameObject. ApplyStyle loads a font by resource path, then writes
 * a light grey colour (0.9 on each channel), a 20 by 20 scale and a 2 by 2 shadow at 80 percent
 * black onto that label. The whole look lives in these field initialisers.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_BaseEditor : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(0.9f, 0.9f, 0.9f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(20, 20, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2				m_LabelEffectSize	= new Vector2(2, 2);	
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
			// Reached only if the UILabel has been taken off, since RequireComponent normally
			// keeps one present. It logs with this component as context and leaves the label
			// unchanged.
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
		}
	}	
}
