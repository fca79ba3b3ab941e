/*
 * Styles this object's label with its own Impact_numbers_rankup font at a large 180 by 180 scale,
 * in opaque white, with a black shadow at 0.8 alpha, offset 2 by 2.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_numbers_rankup : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Impact_numbers_rankup";
	/// <summary>
	/// 255/255 in every channel gives 1.0, which is solid white.
	/// </summary>
	private Color m_LabelColor = new Color(255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f);
	protected Vector3 m_LabelScale = new Vector3(180.0f, 180.0f, 1.0f);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2 m_LabelEffectSize = new Vector2(2.0f, 2.0f);
	
	public override void ApplyStyle()
	{
		// Uses the UILabel on this object; if there is none, only an error is logged.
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
