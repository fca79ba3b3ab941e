/*
 * Gives the UILabel on this object the numbers font in Color.white at a 50x50 scale. ApplyStyle
 * also applies a fully opaque black Shadow effect at a distance of 3 by 3.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Impact_rewardCount : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = Color.white;
	protected Vector3 m_LabelScale = new Vector3(50, 50, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 1f);
	private Vector2 m_LabelEffectSize = new Vector2(3, 3);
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
            // With no label found, no property is touched and the call only logs, passing this
            // component as the context.
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }
	#endregion
	
	#region Private Functions
	#endregion
}
