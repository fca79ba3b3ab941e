/*
 * Base component that moves a float from its current value toward a target over a given duration.
 * It reports each step through virtual hooks that subclasses override. SetValue sets the target
 * and resets the clock, and Update advances the value each frame by linear interpolation from
 * where it started.
 */
using UnityEngine;

public class AnimableValue : MonoBehaviour
{
	private float m_OldValue;
	private float m_CurrentValue;
	private float m_TargetValue;
	private float m_AnimationDuration;
	private float m_CurrentTime;
	
	public float CurrentValue
	{
		get
		{
			return m_CurrentValue;
		}
	}

	public void SetValue(float a_Value, float a_AnimationDuration)
	{
		// If we're not targeting the same value
		if(m_TargetValue != a_Value)
		{
			m_TargetValue = a_Value;
			m_AnimationDuration = a_AnimationDuration;
			
			// Set values immediately if we aren't supposed to animate
			if(a_AnimationDuration == 0f)
			{
				m_OldValue = m_CurrentValue = a_Value;
				OnAnimationStarted();
				ValueUpdated(a_Value);
				OnAnimationStopped();
			}
			// Else, start the animation
			else
			{
				m_OldValue = m_CurrentValue;
				m_CurrentTime = 0;
				OnAnimationStarted();
			}
		}
		else
		{
			OnAnimationStarted();
			OnAnimationStopped();
		}
	}

	void Update()
	{
		// Runs only while time remains and the target has not been reached. A zero duration never
		// enters here, because SetValue has already settled the value.
		if(m_CurrentTime < m_AnimationDuration && m_CurrentValue != m_TargetValue)
		{
			m_CurrentTime += Time.deltaTime;
			// For example, from 0 to 10 over 2s: after 0.5s the percent is 0.25, giving 2.5. Once
			// 2s have passed, the percent clamps to 1, the value snaps to 10 and
			// OnAnimationStopped fires.
			float percent = Mathf.Min(m_CurrentTime / m_AnimationDuration, 1.0f);
			
			if(percent != 1f)
			{
				m_CurrentValue = Mathf.Lerp(m_OldValue, m_TargetValue, percent);
				ValueUpdated(m_CurrentValue);
			}
			else
			{
				m_CurrentValue = m_TargetValue;
				ValueUpdated(m_CurrentValue);
				OnAnimationStopped();
			}
		}
	}

	protected virtual void OnAnimationStarted()
	{
	}

	protected virtual void ValueUpdated(float a_NewValue)
	{
	}

	protected virtual void OnAnimationStopped()
	{
	}
}
