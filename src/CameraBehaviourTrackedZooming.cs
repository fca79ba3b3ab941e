using UnityEngine;

/// <summary>
/// Two-finger pinch zoom. It changes the camera height and keeps the ground point under the
/// fingers' midpoint fixed.
/// </summary>
public class CameraBehaviourTrackedZooming {
	/// <summary>
	/// Finger pairs closer than this are ignored, so a near-zero start distance is never used as a
	/// divisor.
	/// </summary>
	const float m_MinTouchDistanceInPixels = 10; // just in case. 
	
	Transform m_CameraTransform;
	
	float m_CameraHeightLow;
	float m_CameraHeightHigh;
	
	bool m_Controlling = false;
	bool m_Zooming = false;
	
	Vector3 m_InitialCenterWorldSpace;  
	float m_InitialTouchDistance;
	float m_InitialCameraHeight;

	Vector3 m_TouchPositionA; // in screen pixels
	Vector3 m_TouchPositionB;

	
	public CameraBehaviourTrackedZooming(Transform a_CameraTransform, float a_CameraHeightLow, float a_CameraHeightHigh, float a_ZoomStep) {
		m_CameraTransform = a_CameraTransform;
		m_CameraHeightLow = a_CameraHeightLow; // We will zoom into this HEIGHT. Smaller number is equals to Zooming in. 
		m_CameraHeightHigh = a_CameraHeightHigh;
	}
	
	public bool IsControlling() {
		return m_Controlling;
	}
	
	public bool IsZooming() {
		return m_Zooming;
	}
	
	/// <summary>
	/// Controlling is always set, but zooming only starts when the fingers are far enough apart.
	/// The start height, distance and world midpoint become the references for later frames.
	/// </summary>
	public bool ZoomStart(Vector3 a_Position1, Vector3 a_Position2 ) { // in screen pixels
		m_Controlling = true;
		float distance = Vector3.Distance(a_Position1, a_Position2);
		if ( distance > m_MinTouchDistanceInPixels ) {
			m_Zooming = true;
			// we need the world positions.
			Vector3 centerScreenPixels = Vector3.Lerp(a_Position1, a_Position2, 0.5f);
			m_InitialCenterWorldSpace = ProjectionUtility.GetWorldGroundPosition(ProjectionUtility.ConvertScreenPixelsToScreenSpace(centerScreenPixels));
			
			m_InitialTouchDistance = distance;
			m_InitialCameraHeight = m_CameraTransform.position.y;
			m_TouchPositionA = a_Position1;
			m_TouchPositionB = a_Position2;
		} 
		return m_Zooming;
	}
	
	public void ZoomUpdate(Vector3 a_Position1, Vector3 a_Position2) {
		float distance = Vector3.Distance(a_Position1, a_Position2);
		if ( distance > m_MinTouchDistanceInPixels ) {
			m_TouchPositionA = a_Position1;
			m_TouchPositionB = a_Position2;
		}
		else { // distance is too small - we might already be in the control bounds. 
			m_Zooming = false;
		}
	}
	
	public void ZoomStop() {
		m_Zooming = false;
		m_Controlling = false;
	}
	
	public void Update(bool a_AllowControl) {
		if ( a_AllowControl ) { // fingers for this object is in there
			if (m_Zooming) {
				float delta = Vector3.Distance(m_TouchPositionA, m_TouchPositionB) / m_InitialTouchDistance;
				// delta is the ratio of the current finger distance to the initial one
				
				// pinch out makes height smaller = zoom in.
				float height = Mathf.Clamp( m_InitialCameraHeight / delta, m_CameraHeightLow, m_CameraHeightHigh);
				Vector3 cameraPosition = m_CameraTransform.position;
				cameraPosition.y = height;
				m_CameraTransform.position = cameraPosition;
				
				// Zoom into the center of the fingers
				Vector3 centerScreenPixels = Vector3.Lerp(m_TouchPositionA, m_TouchPositionB, 0.5f);
				// This midpoint must be projected after the height changes, so the pivot shift
				// reflects the new zoom.
				Vector3 centerWorldSpace = ProjectionUtility.GetWorldGroundPosition(ProjectionUtility.ConvertScreenPixelsToScreenSpace(centerScreenPixels));
	
				// Difference between two points gives the pivot of zooming. 
				Vector3 difference = m_InitialCenterWorldSpace - centerWorldSpace;

				// Move so it takes a pivot point
				m_CameraTransform.position += difference;
			}
		}
	}
}
