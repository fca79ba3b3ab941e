/*
 * Applies a fixed style to the UILabel on this object when ApplyStyle runs. It sets the outline
 * font path, a warm light gray (0.9, 0.9, 0.82), an 18x18 scale, and a black effect at 60% alpha
 * with a distance of 12 by 12.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_Capacity : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	/// <summary>
	/// This field is left unassigned, so the label gets the zero-valued member of UILabel.Effect
	/// rather than a chosen effect.
	/// </summary>
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay_outline";
	private Color m_LabelColor = new Color(0.9f, 0.9f, 0.82f, 1f);
	protected Vector3 m_LabelScale = new Vector3(18, 18, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .6f);
	private Vector2 m_LabelEffectSize = new Vector2(12, 12);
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
