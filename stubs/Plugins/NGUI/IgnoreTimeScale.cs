// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>
/// Base of behaviours that animate in real time, so they move while the game is paused (timeScale 0).
/// Subclasses call UpdateRealTimeDelta once per Update.
/// </summary>
public class IgnoreTimeScale : MonoBehaviour
{
	private float m_TimeStart;
	private float m_TimeDelta;
	private bool m_TimeStarted;

	/// <summary>Real seconds between the last two UpdateRealTimeDelta calls.</summary>
	public float realTimeDelta
	{
		get { return m_TimeDelta; }
	}

	protected virtual void OnEnable()
	{
		m_TimeStarted = true;
		m_TimeDelta = 0f;
		m_TimeStart = Time.realtimeSinceStartup;
	}

	/// <summary>Measures the real time since the last call (at most one second) and returns it.</summary>
	protected float UpdateRealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		if (m_TimeStarted)
		{
			m_TimeDelta = Mathf.Clamp(now - m_TimeStart, 0f, 1f);
		}
		else
		{
			m_TimeStarted = true;
			m_TimeDelta = 0f;
		}
		m_TimeStart = now;
		return m_TimeDelta;
	}
}
