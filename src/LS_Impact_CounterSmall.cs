/*
 * Applies a shadowed numbers style to the UILabel on this object. It sets pure white, a 26x26
 * scale, and a Shadow effect in black at 60% alpha with a distance of 4 by 4.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Impact_CounterSmall : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1f, 1f, 1f, 1f);
	protected Vector3 m_LabelScale = new Vector3(26, 26, 1);
	/// <summary>
	/// Set explicitly to Shadow, so the effect color and distance below apply to that shadow rather
	/// than to a default effect.
	/// </summary>
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .6f);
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
