/*
 * Pairs a label driven by a looping-sound TickableCounter with an icon that highlights while the
 * value ticks. The highlight is a scale animation and a colour tween. Update must be called each
 * frame, and it rewrites the label only when the shown value changes. The counter's completion
 * callback turns the highlight off.
 */
using System;
using UnityEngine;

public sealed class TweenTickPair
{
    private UISprite m_Icon;
    private UITweenTargetColor m_IconTween;
    private Animation m_IconAnim;
    private string m_AnimScaleUp;
    private string m_AnimScaleDown;
    private UILabel m_Label;
    private TickableCounter m_LabelTicker;
    private Action<UILabel, int> m_ApplyValueToLabel;

    public int CurrentValue{get { return m_LabelTicker.CurrentValue; }}
    public int   TargetValue{get { return m_LabelTicker.TargetValue; }}

    public TweenTickPair(UISprite a_Icon, UILabel a_Label, int a_InitialValue, float a_TickingDuration, string a_TickingAudioName, string a_LoopEndAudioName, Action<UILabel, int> a_ApplyValueToLabel, string[] a_ScaleAnims)
    {
        // TickingStopped is handed in, so reaching the target reverts the highlight.
        m_LabelTicker = new TickableCounter(a_TickingDuration, a_InitialValue, a_TickingAudioName, a_LoopEndAudioName, true, TickingStopped);
        m_Icon = a_Icon;
        m_Label = a_Label;
        m_ApplyValueToLabel = a_ApplyValueToLabel;

        // Shown now because Update writes the label only on change.
        m_ApplyValueToLabel(m_Label, a_InitialValue);
        // Found by searching from the icon upward through its parents.
        m_IconAnim = a_Icon.transform.GetComponentInParent<Animation>();
        // Index 0 is the scale-up clip, index 1 the scale-down clip.
        m_AnimScaleUp = a_ScaleAnims[0];
        m_AnimScaleDown = a_ScaleAnims[1];
        m_IconTween = m_Icon.GetComponent<UITweenTargetColor>();
    }

    public void SetValue(int a_Value, bool a_Snap)
    {
        // Compared with both the shown value and the target, so setting the same target again while
        // ticking still restarts the highlight.
        if (a_Value != m_LabelTicker.CurrentValue || a_Value != m_LabelTicker.TargetValue)
        {
            // Read before the counter's target changes.
            bool wasTicking = m_LabelTicker.CurrentValue != m_LabelTicker.TargetValue;
            // Back to the shown value there is nothing to tick, so it is snapped: the counter stops
            // its loop there and the highlight is reverted.
            bool snap = a_Snap || a_Value == m_LabelTicker.CurrentValue;
            m_LabelTicker.SetValue(a_Value, snap);

            if (snap)
            {
                m_ApplyValueToLabel(m_Label, a_Value);
                // Reverted only if ticking had highlighted it.
                if (wasTicking)
                {
                    IconHighlight(false);
                }
            }
            else
            {
                // Each retarget replays the highlight, even mid-tick.
                IconHighlight(true);
            }
        }
    }

    public void Update(float a_DeltaTime)
    {
        int oldValue = m_LabelTicker.CurrentValue;
        int newValue = m_LabelTicker.Update(a_DeltaTime);

        if (oldValue != newValue)
        {
            m_ApplyValueToLabel(m_Label, newValue);
        }
    }

    private void TickingStopped()
    {
        IconHighlight(false);
    }

    public void IconHighlight(bool a_On)
    {
        if (a_On)
        {
            m_IconAnim.Play(m_AnimScaleUp);
            // True plays the tween toward its target colour, and false plays it back.
            m_IconTween.Play(true, null);
        }
        else
        {
            m_IconAnim.Play(m_AnimScaleDown);
            m_IconTween.Play(false, null);
        }
    }
}
