using UnityEngine;

/// <summary>
/// Base of a MonoBehaviour with one live instance, created on first use on its own persistent
/// GameObject.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_Instance;

	/// <summary>
	/// Registers this object as the instance; a second instance destroys itself.
	/// </summary>
	protected virtual void Awake()
	{
		if (s_Instance != null && s_Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_Instance = this as T;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Returns the live instance, or creates one on a new GameObject named a_ObjectName.
	/// </summary>
	protected static T GetInstance(string a_ObjectName)
	{
		if (s_Instance == null)
		{
			s_Instance = new GameObject(a_ObjectName).AddComponent<T>();
		}
		return s_Instance;
	}
}
