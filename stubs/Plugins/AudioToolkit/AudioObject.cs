// Stand-in of the audio toolkit plugin (see README): its AudioObject, a small replacement written from src's
// callers (Stop, IsPlaying, IsPaused, Play). It plays nothing; it keeps time on the engine's real-time clock.
using System;
using UnityEngine;

/// <summary>
/// One playing instance of an audio item, made by AudioController.Play. It counts as playing until it is stopped
/// or its clip's length has passed (time spent paused does not count); then it is recycled (destroyed).
/// </summary>
public class AudioObject : MonoBehaviour, IRegisteredComponent
{
	private AudioCategory m_Category;
	private float m_Length;
	private float m_StartTime;
	private float m_PauseTime = -1.0f;
	private float m_StopTime = float.MaxValue;
	private bool m_Recycled;

	/// <summary>
	/// The category of the item this object plays.
	/// </summary>
	internal AudioCategory Category
	{
		get { return m_Category; }
	}

	/// <summary>
	/// True once the object has finished and been handed back (PoolableReference.Get then gives null).
	/// </summary>
	internal bool IsRecycled
	{
		get { return m_Recycled; }
	}

	public Type GetRegisteredComponentBaseClassType()
	{
		return typeof(AudioObject);
	}

	/// <summary>
	/// Starts playing a_Length seconds of the item's category a_Category now.
	/// </summary>
	internal void Setup(AudioCategory a_Category, float a_Length)
	{
		m_Category = a_Category;
		m_Length = a_Length;
		m_StartTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Resumes a paused object, else plays it again from the start, after a_Delay seconds.
	/// </summary>
	public void Play(float a_Delay)
	{
		float now = Time.realtimeSinceStartup;
		if (m_PauseTime >= 0.0f)
		{
			if (now > m_PauseTime)
			{
				m_StartTime += now - m_PauseTime;
			}
			m_StartTime += a_Delay;
			m_PauseTime = -1.0f;
		}
		else
		{
			m_StartTime = now + a_Delay;
			m_StopTime = float.MaxValue;
		}
	}

	public void Stop()
	{
		StopAfter(0.0f);
	}

	/// <summary>
	/// Keeps playing while fading out for a_FadeOut seconds, then stops.
	/// </summary>
	internal void StopAfter(float a_FadeOut)
	{
		m_StopTime = Mathf.Min(m_StopTime, Time.realtimeSinceStartup + a_FadeOut);
		if (a_FadeOut <= 0.0f)
		{
			Recycle();
		}
	}

	/// <summary>
	/// Pauses after fading out for a_FadeOut seconds.
	/// </summary>
	internal void Pause(float a_FadeOut)
	{
		m_PauseTime = Time.realtimeSinceStartup + a_FadeOut;
	}

	public bool IsPlaying()
	{
		return !m_Recycled && !IsFinished() && !(m_PauseTime >= 0.0f && Time.realtimeSinceStartup >= m_PauseTime);
	}

	/// <summary>
	/// True when paused; with a_ReturnTrueIfStillFadingOut also while still fading out towards the pause.
	/// </summary>
	public bool IsPaused(bool a_ReturnTrueIfStillFadingOut)
	{
		return !m_Recycled && !IsFinished() && m_PauseTime >= 0.0f && (a_ReturnTrueIfStillFadingOut || Time.realtimeSinceStartup >= m_PauseTime);
	}

	private bool IsFinished()
	{
		float now = Time.realtimeSinceStartup;
		float playedUntil = m_PauseTime >= 0.0f ? Mathf.Min(now, m_PauseTime) : now;
		return now >= m_StopTime || playedUntil - m_StartTime >= m_Length;
	}

	private void Awake()
	{
		RegisteredComponentController.Register(this);
	}

	private void Update()
	{
		if (!m_Recycled && IsFinished())
		{
			Recycle();
		}
	}

	private void OnDestroy()
	{
		RegisteredComponentController.Unregister(this);
	}

	private void Recycle()
	{
		if (!m_Recycled)
		{
			m_Recycled = true;
			RegisteredComponentController.Unregister(this);
			ObjectPoolController.Destroy(gameObject);
		}
	}
}
