// Stand-in of the audio toolkit plugin (see README): its SingletonMonoBehaviour<T>, a small replacement written from
// src's callers (AudioController.Instance / DoesInstanceExist).
using UnityEngine;

/// <summary>
/// A MonoBehaviour of which one instance is meant to exist: the instance registers itself on Awake and forgets
/// itself on OnDestroy; Instance finds one in the scene when none has registered yet.
/// </summary>
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour, ISingletonMonoBehaviour where T : MonoBehaviour
{
	private static T s_Instance;

	/// <summary>
	/// The instance, or null (with a warning) when none exists.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (!DoesInstanceExist())
			{
				Debug.LogWarning("No instance of " + typeof(T).Name + " exists");
			}
			return s_Instance;
		}
	}

	public bool isSingletonObject
	{
		get { return true; }
	}

	/// <summary>
	/// True while an instance is alive (looked up in the scene when none has registered).
	/// </summary>
	public static bool DoesInstanceExist()
	{
		if ((Object)s_Instance == null)
		{
			s_Instance = FindObjectOfType(typeof(T)) as T;
		}
		return (Object)s_Instance != null;
	}

	protected virtual void Awake()
	{
		if ((Object)s_Instance == null)
		{
			s_Instance = this as T;
		}
	}

	protected virtual void OnDestroy()
	{
		if (ReferenceEquals(s_Instance, this))
		{
			s_Instance = null;
		}
	}
}
