/*
 * Styles the UILabel on this object with a numbers font, a pale yellow-white color, a 52x52 scale,
 * and an opaque near-black effect at a distance of 3 by 3. The color and scale are protected so
 * that subclasses can swap them before ApplyStyle reads them.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_LevelScoreCounter : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Gunplay_numbersOutlined";
	/// <summary>
	/// Protected because LS_GunPlay_LevelScoreCounter_AltColor overwrites it in Awake, and
	/// ApplyStyle then uses the replaced color.
	/// </summary>
	protected Color m_LabelColor = new Color(1f, 1f, 0.9f, 1f);
	protected Vector3 m_LabelScale = new Vector3(52, 52, 1);
	private Color m_LabelEffectColor = new Color(0.1f, 0.1f, 0.1f, 1f);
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
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }
	#endregion
	
	#region Private Functions
	#endregion
}
