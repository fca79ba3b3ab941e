/*
 * Styles this object's label green (0.54, 0.77, 0.23) in the Cleanvertising font at a 22 by 22
 * scale with effect None.
 */
using UnityEngine;
[RequireComponent(typeof(UILabel))]
public class LS_UnitUsedInBase : ElementStyle
{
	/// <summary>
	/// The 0.8-alpha black effect color and the 3 by 3 distance are still assigned on every call,
	/// even though the style here is None.
	/// </summary>
	private UILabel.Effect m_LabelEffect = UILabel.Effect.None;
	private string m_LabelFont = "UI/Fonts/Cleanvertising";
	private Color m_LabelColor = new Color(0.54f, 0.77f, 0.23f, 1.0f);
	/// <summary>
	/// Becomes the transform's localScale; z stays at 1.
	/// </summary>
	protected Vector3 m_LabelScale = new Vector3(22, 22, 1);
	private Color m_LabelEffectColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
	private Vector2 m_LabelEffectSize = new Vector2(3.0f, 3.0f);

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
