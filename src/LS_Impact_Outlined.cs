/*
 * Styles the UILabel on this object with the numbers font in a yellow tone (1, 0.92, 0.5) at a
 * 32x32 scale. It adds a nearly opaque black Shadow effect at a distance of 4 by 4.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Impact_Outlined : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1f, .92f, .5f, 1f);
	protected Vector3 m_LabelScale = new Vector3(32, 32, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	/// <summary>
	/// An alpha of 0.9 keeps the shadow almost solid, and lowering it toward 0 fades the shadow
	/// out.
	/// </summary>
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, 0.9f);
	private Vector2 m_LabelEffectSize = new Vector2(4, 4);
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
