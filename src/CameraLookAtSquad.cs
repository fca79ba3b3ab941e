using UnityEngine;

public class CameraLookAtSquad : MonoBehaviour
{
	[SerializeField] Vector3 m_Offset;

	Transform[] m_Transforms;

	Transform m_CachedTransform;

	Vector3 m_AppliedOffset;
	
	public void LookAt(Transform[] a_Transforms) {
		m_Transforms = a_Transforms;
	}
	
	void Awake() {
		m_CachedTransform = transform;
	}
	
	void LateUpdate()
	{
		// Nothing happens until LookAt has supplied an array. An empty array aims at the world
		// origin.
		if (m_Transforms != null)
		{
			// Find the average of all our transforms
			Vector3 targetCenter = Vector3.zero;
			if (m_Transforms.Length > 0)
			{
				foreach (Transform transform in m_Transforms)
				{
					targetCenter += transform.position;
				}
				targetCenter /= m_Transforms.Length;
			}
			
			// Move to a fixed line - outside the box. 
			Vector3 cameraPos = m_CachedTransform.position - m_AppliedOffset;
			// Only X follows the squad, so the camera slides along a fixed line.
			cameraPos.x = targetCenter.x;
			m_CachedTransform.position = cameraPos;
			
			// Focus on the center always
			m_CachedTransform.LookAt(targetCenter);	
			// The offset is added after LookAt, so it shifts the camera without re-aiming it.
			m_CachedTransform.position += m_Offset;
			m_AppliedOffset = m_Offset;
		}
	}
	
	
}
