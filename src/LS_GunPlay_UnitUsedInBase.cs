/*
 * Styles the UILabel on this object with the Cleanvertising font in a soft green (0.60, 0.82,
 * 0.55) at a 26x26 scale. It adds a black effect at 60% alpha with a distance of 12 by 12.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_UnitUsedInBase : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Cleanvertising";
	/// <summary>
	/// Green is the strongest channel, so the text reads green. This color is the only value that
	/// differs from LS_GunPlay_NameCounters.
	/// </summary>
	private Color m_LabelColor = new Color(.60f, .82f, .55f, 1f);
	protected Vector3 m_LabelScale = new Vector3(26, 26, 1);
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
