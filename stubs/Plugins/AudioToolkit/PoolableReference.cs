// Stand-in of the audio toolkit plugin (see README): its PoolableReference<T>, a small replacement written from
// src's callers (they keep playing AudioObjects through it).
using UnityEngine;

/// <summary>
/// A reference that gives null once its object is gone: destroyed, or (an AudioObject) finished and recycled.
/// It accepts null.
/// </summary>
public class PoolableReference<T> where T : Component
{
	private readonly T m_Object;

	public PoolableReference(T a_Object)
	{
		m_Object = a_Object;
	}

	public T Get()
	{
		AudioObject audioObject = m_Object as AudioObject;
		if ((Object)m_Object == null || (audioObject != null && audioObject.IsRecycled))
		{
			return null;
		}
		return m_Object;
	}
}
