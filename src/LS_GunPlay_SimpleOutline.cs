/*
 * Styles the UILabel on this object with the outline font, a pale yellow-white color, a 34x34
 * scale, and a black effect at 65% alpha with a distance of 10 by 10. All six properties are
 * overwritten on each ApplyStyle call.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_SimpleOutline : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	/// <summary>
	/// Not initialized, so the effect style written is the zero-valued member of UILabel.Effect.
	/// </summary>
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay_outline";
	private Color m_LabelColor = new Color(1f, 1f, .9f, 1f);
	protected Vector3 m_LabelScale = new Vector3(34, 34, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .65f);
	private Vector2 m_LabelEffectSize = new Vector2(10, 10);
	#endregion
	
	#region Public Functions
	override public void ApplyStyle()
    {
		var label = transform.GetComponent<UILabel>();
        if ( label != null )
        {
            label.font = StyleFunctions.GetFontAtPath(m_LabelFont);
            label.color = m_LabelColor;
            label.transform.localScale = m_LabelScale;
            label.effectStyle = m_LabelEffect;
            label.effectColor = m_LabelEffectColor;
            label.effectDistance = m_LabelEffectSize;
        }
        else
        {
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }
	#endregion
	
	#region Private Functions
	
	#endregion
}
