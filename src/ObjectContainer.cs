/*
 * Looks up one of its serialized objects by name. It returns the first match, or null when none
 * matches.
 */
using System;
using UnityEngine;

public sealed class ObjectContainer : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.Object[] m_Objects;

	public UnityEngine.Object Get(string a_Name)
	{
		return Array.Find(m_Objects, delegate(UnityEngine.Object obj)
		{
			return obj.name == a_Name;
		});
	}
}
