/*
 * Applies a small numbers style to the UILabel on this object: white at 22x22, with a black Shadow
 * effect at 60% alpha and a distance of 3 by 3. The values are copied from the fields on each
 * ApplyStyle call.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_Impact_Timer : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1f, 1f, 1f, 1f);
	protected Vector3 m_LabelScale = new Vector3(22, 22, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .6f);
	private Vector2 m_LabelEffectSize = new Vector2(3f, 3f);
	#endregion
	
	#region Public Functions
	override public void ApplyStyle()
    {
		var label = transform.GetComponent<UILabel>();
        if ( label != null )
        {
            label.font = StyleFunctions.GetFontAtPath(m_LabelFont);
            label.color = m_LabelColor;
            // The scale is set on the label's transform, not on the label itself, so it also
            // scales any child objects of this object.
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
