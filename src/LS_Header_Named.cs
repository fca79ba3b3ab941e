/*
 * Applies a near-white header look to the UILabel on the same GameObject when ApplyStyle is
 * called. It sets the font by path, a 24 by 24 scale and a shadow at 70 percent black offset 2 by
 * 2.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Header_Named : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 1.0f, 0.96f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(24, 24, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.7f);
	private Vector2				m_LabelEffectSize	= new Vector2(2, 2);	
#endregion
	public override void ApplyStyle()
	{
		UILabel LabelComponent = gameObject.GetComponent<UILabel>();
		// GetComponent returns null only if the required UILabel has been removed. In that case
		// the error is logged and no property is touched.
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
