/*
 * Styles the attached UILabel with its own font path and colour red 1, green 1, blue 0.8. Its
 * scale is non-uniform at 30 wide by 28 high, which stretches glyphs horizontally by about 7
 * percent (30 / 28 ≈ 1.07).
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KomikaHeaderSmall : ElementStyle
{
#region Variables
	private string				m_LabelFont 		= "UI/Fonts/KomikaAxis_spaced";
	private Color				m_LabelColor 		= new Color(1.0f, 1.0f, 0.8f, 1.0f);
	protected Vector3			m_LabelScale 		= new Vector3(30, 28, 1);
	private UILabel.Effect		m_LabelEffect 		= UILabel.Effect.Shadow;
	private Color				m_LabelEffectColor 	= new Color(0.0f, 0.0f, 0.0f, 0.8f);
	/// <summary>
	/// The 18 by 18 shadow offset at 80 percent black is far larger than the 2 to 4 offsets of the
	/// other shadowed styles here.
	/// </summary>
	private Vector2				m_LabelEffectSize	= new Vector2(18, 18);	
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
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
		}
	}	
}
