/*
 * Pushes a fixed text style onto the UILabel on the same object whenever ApplyStyle is called. It
 * sets a font resolved from a path, an off-white color (blue 0.96), a 22x22 scale, and a black
 * effect at 65% alpha with a distance of 10 by 10.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_Buttons : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	/// <summary>
	/// This field is never assigned, so ApplyStyle writes whichever UILabel.Effect member has the
	/// value zero.
	/// </summary>
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Cleanvertising";
	private Color m_LabelColor = new Color(1f, 1f, 0.96f, 1f);
	protected Vector3 m_LabelScale = new Vector3(22, 22, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .65f);
	private Vector2 m_LabelEffectSize = new Vector2(10, 10);
	#endregion
	
	#region Public Functions
	override public void ApplyStyle()
    {
		// Looks only on this object, not its children, for the UILabel that RequireComponent asks
		// Unity to add.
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
