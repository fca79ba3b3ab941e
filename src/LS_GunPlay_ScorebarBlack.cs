/*
 * Applies a dark text style to the UILabel on this object. It sets the Gunplay font, a dark gray
 * of 0.195 per channel, a 40x40 scale, and a fully opaque black effect at a distance of 2 by 2.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_ScorebarBlack : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay";
	/// <summary>
	/// Using 0.195 on each of red, green and blue gives an even gray near black, slightly lighter
	/// than the pure black effect color.
	/// </summary>
	private Color m_LabelColor = new Color(0.195f, 0.195f, 0.195f, 1f);
	protected Vector3 m_LabelScale = new Vector3(40, 40, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, 1f);
	private Vector2 m_LabelEffectSize = new Vector2(2f, 2f);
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
