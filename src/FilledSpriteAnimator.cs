/*
 * Animates a UIFilledSprite's fill amount through the AnimableValue base: ValueUpdated writes each
 * value to the sprite, and OnAnimationStopped fires a one-shot end callback. Awake syncs the
 * animated value to the sprite's current fill.
 */
using System;
using UnityEngine;

public class FilledSpriteAnimator : AnimableValue
{
	[SerializeField]
	float m_BarFillDuration;
	[SerializeField]
	UIFilledSprite m_FilledSprite;

	[SerializeField]
	string m_TickingAudioName;
	[SerializeField]
	string m_LoopEndAudioName;

	PoolableReference<AudioObject> m_PlayingAudio;

	Action m_OnEndCallback;

	void Awake()
	{
		Sync();
	}

	public void Sync()
	{
		SetValue(m_FilledSprite.fillAmount, true, null);
	}
	public void SetValue(float a_Value, bool a_Snap, Action a_OnEndCallback)
	{
		SetValue(a_Value, a_Snap, -1f, a_OnEndCallback);
	}
	/// <summary>
	/// Without a positive explicit duration, the time scales with the distance: going from 0.25 to
	/// 0.75 with m_BarFillDuration 2 takes 1 second.
	/// </summary>
	public void SetValue(float a_Value, bool a_Snap, float a_AnimationDuration, Action a_OnEndCallback)
	{
		float standardDuration = Mathf.Abs(m_FilledSprite.fillAmount - a_Value) * m_BarFillDuration;
		float duration = a_AnimationDuration <= 0f ? standardDuration : a_AnimationDuration;
		SetValueImpl(a_Value, a_Snap, duration, a_OnEndCallback);
	}
	
	private void SetValueImpl(float a_Value, bool a_Snap, float a_AnimationDuration, Action a_OnEndCallback)
	{
		m_OnEndCallback = a_OnEndCallback;
		if (a_Snap)
		{
			SetValue(a_Value, 0f);
		}
		else
		{
			SetValue(a_Value, a_AnimationDuration);
		}
	}

	protected override void ValueUpdated(float a_NewValue)
	{
		m_FilledSprite.fillAmount = a_NewValue;
	}

	/// <summary>
	/// The field is cleared before invoking, so a callback that starts a new SetValue keeps its own
	/// new callback.
	/// </summary>
	protected override void OnAnimationStopped()
	{
		if(m_OnEndCallback != null)
		{
			Action onEndCallback = m_OnEndCallback;
			m_OnEndCallback = null;
			onEndCallback();
		}
	}
}
