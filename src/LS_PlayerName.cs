/*
 * Styles this object's label with the Cleanvertising font, light gray at 0.9 per channel, a 28 by
 * 28 scale and a black shadow at 0.7 alpha, offset 2 by 2.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_PlayerName : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Cleanvertising";
	/// <summary>
	/// The alpha 255/255 works out to 1.0, so the text is fully opaque.
	/// </summary>
	private Color m_LabelColor = new Color(0.9f, 0.9f, 0.9f, 255.0f/255.0f);
	protected Vector3 m_LabelScale = new Vector3(28.0f, 28f, 1.0f);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.7f);
	private Vector2 m_LabelEffectSize = new Vector2(2.0f, 2.0f);
	
	public override void ApplyStyle()
	{
		// If GetFontAtPath cannot load the Cleanvertising resource, it logs and returns null, and
		// the label's font becomes null.
		UILabel l_Label = transform.GetComponent<UILabel>();
		if (l_Label != null)
		{	
			//Font.
			l_Label.font = StyleFunctions.GetFontAtPath(m_LabelFont);
			//Color.
			l_Label.color = m_LabelColor;
			//Scale.
			l_Label.transform.localScale = m_LabelScale;
			//Effect
			l_Label.effectStyle = m_LabelEffect;
			//Effect color.
			l_Label.effectColor = m_LabelEffectColor;
			//Effect size.
			l_Label.effectDistance = m_LabelEffectSize;
		}
		else
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
	}
}
