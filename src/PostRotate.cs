using UnityEngine;

public class PostRotate : MonoBehaviour 
{
	[SerializeField] private Vector3 m_EulerRotation;
	private Quaternion m_Rotation;
	
	private Transform m_CachedTransform;

	// Use this for initialization
	void Awake() 
	{
		m_Rotation = Quaternion.Euler(m_EulerRotation);

        m_CachedTransform = transform;
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
        // Adds the fixed rotation every frame, so the spin rate depends on frame rate.
        m_CachedTransform.rotation *= m_Rotation;
	}
}
