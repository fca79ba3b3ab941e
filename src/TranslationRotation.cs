using System;
using UnityEngine;

/// <summary>
/// A stored pose (position and rotation), e.g. of a camera.
/// </summary>
[Serializable]
public class TranslationRotation
{
	[SerializeField] private Vector3 m_Position;
	[SerializeField] private Quaternion m_Rotation = Quaternion.identity;

	public Vector3 Position
	{
		get { return m_Position; }
	}

	public Quaternion Rotation
	{
		get { return m_Rotation; }
	}
}
