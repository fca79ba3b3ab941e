/*
 * Styles the UILabel on this object at 180x180, the largest scale among these styles. It uses a
 * numbers font, a pure white color, and an opaque near-black effect at a distance of 3 by 3.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_GunPlay_RankUp : ElementStyle
{
	#region Public Data
	#endregion
	
	#region Private Data
	private UILabel.Effect m_LabelEffect;
	private string m_LabelFont = "UI/Fonts/Impact_numbers";
	private Color m_LabelColor = new Color(1f, 1f, 1f, 1f);
	protected Vector3 m_LabelScale = new Vector3(180, 180, 1);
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
            // Z is set to 1, so only the x and y axes of the transform are enlarged.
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
