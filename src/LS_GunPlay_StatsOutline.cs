/*
 * Sets the UILabel on this object to the numbers font at 30x30 and white at 96% alpha whenever
 * ApplyStyle runs. It adds a black effect at 0.758 alpha with a distance of 4 by 4.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_StatsOutline : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	/// <summary>
	/// This field has no initializer, so the effect style written is whichever UILabel.Effect
	/// member has the value zero. LS_GunPlay_StatsIncrease names Shadow instead.
	/// </summary>
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1f, 1f, 1f, .96f);
	protected Vector3 m_LabelScale = new Vector3(30, 30, 1);
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, 0.758f);
	private Vector2 m_LabelEffectSize = new Vector2(4f, 4f);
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
