/*
 * Applies a large text style to the UILabel on this object, copying all values in one ApplyStyle
 * call. It sets the outline font, a pale yellow-white color, a 48x48 scale, and a black effect at
 * 60% alpha with a distance of 10 by 10.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_PlayerLevel : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	/// <summary>
	/// This field is unassigned, so the effect style written is the zero-valued member of
	/// UILabel.Effect.
	/// </summary>
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay_outline";
	private Color m_LabelColor = new Color(1f, 1f, 0.9f, 1f);
	protected Vector3 m_LabelScale = new Vector3(48, 48, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .6f);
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
            // The label is left as it was, and only this error reports the miss. The context
            // argument ties the error to this component.
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }
	#endregion
	
	#region Private Functions
	#endregion
}
