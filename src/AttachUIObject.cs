/*
 * Creates the assigned prefab as a child of this object in Awake and exposes the instance. With no
 * prefab assigned it logs an error, and the instance stays null.
 */
using UnityEngine;

public sealed class AttachUIObject : MonoBehaviour
{
	[SerializeField]
	GameObject m_ObjectPrefab;

	GameObject m_PrefabInstance;

	public GameObject GetPrefabInstance() { return m_PrefabInstance; }

	void Awake()
	{
		if (m_ObjectPrefab == null)
		{
			Debug.LogError("No UI object prefab attached!");
			return;
		}

		m_PrefabInstance = NGUITools.AddChild(gameObject, m_ObjectPrefab);
	}
}
