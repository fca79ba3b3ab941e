/*
 * Gives the UILabel on this object the outline font, a 24x24 scale, and a pale yellow-white color
 * each time ApplyStyle runs. It also sets a short black effect with a distance of 4 by 4 at 60%
 * alpha.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_NameCountersSmall : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay_outline";
	/// <summary>
	/// Protected so that LS_GunPlay_NameCountersSmall_NegColor can replace it with
	/// NotEnoughCreditsColor in Awake.
	/// </summary>
	protected Color m_LabelColor = new Color(1f, 1f, 0.9f, 1f);
	protected Vector3 m_LabelScale = new Vector3(24, 24, 1);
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
