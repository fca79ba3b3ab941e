/*
 * ApplyStyle copies the font, colour, scale and shadow settings below onto the UILabel of the same
 * GameObject; RequireComponent makes Unity add a UILabel whenever this component is added.
 */
using UnityEngine;

/// <summary>
/// White Artisan12 text at scale 26 with an 80% alpha black shadow.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class LS_Artisan12_Text : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Artisan12";
	private Color m_LabelColor = Color.white;
	protected Vector3 m_LabelScale = new Vector3(26, 26, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0f, 0f, 0f, 0.8f);
	private Vector2 m_LabelEffectSize = new Vector2(4, 4);

	override public void ApplyStyle()
	{
		UILabel label = transform.GetComponent<UILabel>();
		if (label != null)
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
			// Reached when no UILabel is found; nothing is styled then.
			Debug.LogError("Unable to find the Label child on LabelStyle", this);
		}
	}
}
