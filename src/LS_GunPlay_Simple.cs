/*
 * Gives the UILabel on this object the same font, color and effect values as LS_GunPlay_Buttons
 * but at a 32x32 scale. ApplyStyle applies them all in one pass.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_Simple : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Cleanvertising";
	private Color m_LabelColor = new Color(1f, 1f, 0.96f, 1f);
	protected Vector3 m_LabelScale = new Vector3(32, 32, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .65f);
	private Vector2 m_LabelEffectSize = new Vector2(10, 10);
	#endregion
	
	#region Public Functions
	override public void ApplyStyle()
    {
		var label = transform.GetComponent<UILabel>();
        if ( label != null )
        {
            // The font is looked up through StyleFunctions on every call, while the other five
            // assignments copy field values unchanged.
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
