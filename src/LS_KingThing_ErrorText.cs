/*
 * Styles the UILabel on this object with the KingThing font in off-white at a 26x26 scale when
 * ApplyStyle is called. It adds a black Shadow effect at 0.7812 alpha with a distance of 6 by 5.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KingThing_ErrorText : ElementStyle {

    private string m_LabelFont = "UI/Fonts/KingThing";
    private Color m_LabelColor = new Color(1f, 1f, .953f, 1f);
    protected Vector3 m_LabelScale = new Vector3(26, 26, 1);
    private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
    private Color m_LabelEffectColor = new Color(0f, 0f, 0f, .7812f);
    /// <summary>
    /// The x and y distances differ, 6 against 5, so the shadow is not offset equally along both
    /// axes.
    /// </summary>
    private Vector2 m_LabelEffectSize = new Vector2(6, 5);

    override public void ApplyStyle() {
        var label = transform.GetComponent<UILabel>();
        if (label != null) {
            label.font = StyleFunctions.GetFontAtPath(m_LabelFont);
            label.color = m_LabelColor;
            label.transform.localScale = m_LabelScale;
            label.effectStyle = m_LabelEffect;
            label.effectColor = m_LabelEffectColor;
            label.effectDistance = m_LabelEffectSize;
        } else {
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }

}
