/*
 * Styles this object's label red-orange (1, 0.29, 0.13) in the Cleanvertising font at a 22 by 22
 * scale, with a black shadow at 0.8 alpha, offset 2 by 2.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_Text_Unavailable_Red : ElementStyle
{
	private string m_LabelFont = "UI/Fonts/Cleanvertising";
	private Color m_LabelColor = new Color(1.0f, 0.29f, 0.13f, 1.0f);
	protected Vector3 m_LabelScale = new Vector3(22, 22, 1);
	private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2 m_LabelEffectSize = new Vector2(2.0f, 2.0f);
	
	/// <summary>
	/// Applies all six fields in a fixed order; nothing is read back from the label, so earlier
	/// edits to these properties are lost.
	/// </summary>
	public override void ApplyStyle()
	{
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
