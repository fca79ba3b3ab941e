using UnityEngine;

/// <summary>
/// Look-ups up a Transform's parent chain.
/// </summary>
public static class TransformExtensions
{
	/// <summary>
	/// The first T on a_Transform or one of its parents, or null.
	/// </summary>
	public static T GetComponentInParent<T>(Transform a_Transform) where T : Component
	{
		for (Transform current = a_Transform; current != null; current = current.parent)
		{
			T component = current.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetComponentInParent, as an extension.
	/// </summary>
	public static T GetFirstComponentInParents<T>(this Transform a_Transform) where T : Component
	{
		return GetComponentInParent<T>(a_Transform);
	}
}
