/*
 * Turns this object toward the main camera each frame, using one of five modes chosen in the
 * inspector. The camera transform is cached on enable, and the horizontal modes remove vertical
 * tilt.
 */
using UnityEngine;

/** Basic script rotating a transform towards a camera. */
public sealed class FaceCamera : MonoBehaviour 
{

	private enum EFacingType
	{
		LegacyFacing = 0,
		CameraPosition = 1,
		CameraPositionHorizontal = 2,
		CameraFacing = 3,
		CameraFacingHorizontal = 4,
	}

	[SerializeField] private EFacingType m_FacingType;

	private Transform m_CameraTransform = null;

	private Transform m_Transform;
	void Awake() { m_Transform = transform; }

	void OnEnable()
	{
		// If no main camera exists, the cached transform keeps its previous value.
		Camera c = Camera.main;
		if( c != null )
		{
			m_CameraTransform = c.transform;
		}
	}

	void Update()
	{
		switch( m_FacingType )
		{
		case EFacingType.LegacyFacing:
			// Keeps its own forward axis and sets its up vector to the camera's backward
			// direction.
			m_Transform.rotation = Quaternion.LookRotation( m_Transform.forward, m_CameraTransform.rotation*Vector3.back );
			break;
		case EFacingType.CameraPosition:
			m_Transform.LookAt( m_CameraTransform );
			break;
		case EFacingType.CameraPositionHorizontal:
			Vector3 l = m_CameraTransform.position;
			// Matching this object's height means it turns only about the vertical axis.
			l.y = m_Transform.position.y;
			m_Transform.LookAt( l );
			break;
		case EFacingType.CameraFacing:
			// This mirrors the camera's view direction rather than pointing at the camera's
			// position.
			m_Transform.rotation = Quaternion.LookRotation( m_CameraTransform.forward*-1f );
			break;
		case EFacingType.CameraFacingHorizontal:
			Vector3 v = m_CameraTransform.forward;
			v.y = 0f;
			// A camera looking straight up or down flattens to a zero vector, so the rotation is
			// left unchanged.
			if( v.sqrMagnitude > 0f )
			{
				m_Transform.rotation = Quaternion.LookRotation( v*-1f );
			}
			break;
		}
	}

}
