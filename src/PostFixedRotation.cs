/*
 * Forces this object's world rotation to fixed Euler angles every LateUpdate, after Update has
 * run, so rotation from parents or other scripts is overwritten each frame. Apply does the same
 * immediately on demand.
 */
using UnityEngine;

public class PostFixedRotation : MonoBehaviour 
{
	[SerializeField]
	private Vector3 m_EulerRotation;
	private Quaternion m_Rotation;
	
	private Transform m_CachedTransform;
	
	// Use this for initialization
	void Awake() 
	{
		m_Rotation = Quaternion.Euler(m_EulerRotation);

        m_CachedTransform = transform;
	}

	void LateUpdate()
	{
		Apply();
	}

	public void Apply()
	{
        m_CachedTransform.rotation = m_Rotation;
	}
}
