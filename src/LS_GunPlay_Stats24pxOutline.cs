/*
 * Applies the numbers font to the UILabel on this object at a 24x24 scale, in near-white at 96%
 * alpha. It adds a black effect at 60% alpha with a distance of 12 by 12.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_Stats24pxOutline : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	/// <summary>
	/// Blue at 0.95 and alpha at 0.96 make the text slightly warm and slightly see-through. Each
	/// channel is in the 0 to 1 range that Unity's Color uses.
	/// </summary>
	private Color m_LabelColor = new Color(1.0f, 1f, .95f, .96f);
	protected Vector3 m_LabelScale = new Vector3(24, 24, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, 0.6f);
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
