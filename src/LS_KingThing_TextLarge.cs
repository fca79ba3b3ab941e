/*
 * Applies the Artisan12 font path to the UILabel on this object in Color.white at a 26x26 scale.
 * It adds a black Shadow effect at 80% alpha with a distance of 4 by 4.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LS_KingThing_TextLarge : ElementStyle
{
    private string m_LabelFont = "UI/Fonts/Artisan12";
    private Color m_LabelColor = Color.white;
    protected Vector3 m_LabelScale = new Vector3(26, 26, 1);
    private UILabel.Effect m_LabelEffect = UILabel.Effect.Shadow;
    private Color m_LabelEffectColor = new Color(0f, 0f, 0f, 0.8f);
    private Vector2 m_LabelEffectSize = new Vector2(4, 4);

    override public void ApplyStyle()
    {
        // Looks only on this object, not its children, for the UILabel that RequireComponent asks
        // Unity to add.
        var label = transform.GetComponent<UILabel>();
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
            Debug.LogError("Unable to find the Label child on LabelStyle", this);
        }
    }
}
