/*
 * Sets the UILabel on this object to the Gunplay font in a dark brown (0.17, 0.15, 0.11), scaled
 * 36x36. It adds a black effect at 60% alpha with a distance of 10 by 10 when ApplyStyle is
 * called.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_ScreenTitle : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	/// <summary>
	/// This field has no initializer, so the label receives the zero-valued member of
	/// UILabel.Effect.
	/// </summary>
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay";
	private Color m_LabelColor = new Color(0.17f, 0.15f, 0.11f, 1f);
	protected Vector3 m_LabelScale = new Vector3(36, 36, 1);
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
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }
	#endregion
	
	#region Private Functions
	#endregion
}
