/*
 * Gives the attached UILabel a large header look. ApplyStyle fetches the font through
 * StyleFunctions and writes an opaque colour of red 1, green 0.8, blue 0. It also sets a 33 by 33
 * scale and a 2 by 2 black shadow at 80 percent alpha.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Header_Large : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/Cleanvertising";
	private Color				m_LabelColor 		= new Color(1.0f, 0.8f, 0.0f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(33, 33, 1);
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
			// Scale is set on the label's transform, so any child transforms of this GameObject
			// are also scaled by 33 on x and y.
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
