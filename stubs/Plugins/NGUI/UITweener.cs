// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>
/// Base of the tweens: runs from 0 to 1 over its duration in real time, samples each step through OnUpdate,
/// raises onFinished at the end and then disables itself (unless onFinished started it again).
/// </summary>
public abstract class UITweener : IgnoreTimeScale
{
	public delegate void OnFinished(UITweener a_Tween);

	public OnFinished onFinished;

	[SerializeField] private float m_Duration = 1f;

	private float m_Factor;

	/// <summary>The object's tween of type T (added when missing), restarted from 0 over a_Duration.</summary>
	protected static T Begin<T>(GameObject a_Go, float a_Duration) where T : UITweener
	{
		T comp = a_Go.GetComponent<T>();
		if (comp == null)
		{
			comp = a_Go.AddComponent<T>();
		}
		comp.m_Duration = a_Duration;
		comp.m_Factor = 0f;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}

	/// <summary>Sets the tweened value for a_Factor (0 to 1).</summary>
	protected abstract void OnUpdate(float a_Factor, bool a_IsFinished);

	protected void Sample(float a_Factor, bool a_IsFinished)
	{
		OnUpdate(Mathf.Clamp01(a_Factor), a_IsFinished);
	}

	protected void Update()
	{
		float delta = UpdateRealTimeDelta();
		m_Factor += (m_Duration > 0f) ? delta / m_Duration : 1f;
		if (m_Factor >= 1f)
		{
			m_Factor = 1f;
			Sample(1f, true);
			if (onFinished != null)
			{
				onFinished(this);
			}
			// A Begin from onFinished has set the factor back to 0: the tween then keeps running.
			if (m_Factor == 1f)
			{
				enabled = false;
			}
		}
		else
		{
			Sample(m_Factor, false);
		}
	}
}
