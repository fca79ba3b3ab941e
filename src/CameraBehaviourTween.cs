using UnityEngine;

/// <summary>
/// Moves a transform toward a target with SmoothDamp. It fires the completion event, then the
/// one-shot callback, when the squared distance drops below 0.1.
/// </summary>
public class CameraBehaviourTween {
	// Closer to zero means faster.
	const float s_SmoothTime		= 0.2f;
	
	const float s_TweenEpsilon 		= 0.1f; 
	const float s_TweenMaxSpeed 	= 1000;
	
	Transform m_Transform;	// Transform being manipulated by the tween.
	
	Vector3 m_TargetPosition;	// Position to reach, final lerp point.
	Vector3 m_PositionToFollow; // Position being manipulated now, to reach the target position.
	
	Vector3 m_CurrentVelocty = Vector3.zero;
	
	bool	m_IsTweening = false;
	
	System.Action m_OnTweenCompletedOnce;
	
	public CameraBehaviourTween(Transform a_Transform) {
		m_Transform = a_Transform;
	}
	
	public event System.Action OnTweenCompleted;
	
	public bool IsControlling() {
		return m_IsTweening;
	}
	
	public void Update(bool a_AllowControl = true) {
		if ( m_IsTweening && a_AllowControl ) {			
			
			m_PositionToFollow = Vector3.SmoothDamp( m_PositionToFollow, m_TargetPosition, ref m_CurrentVelocty, s_SmoothTime, s_TweenMaxSpeed );
			
			m_Transform.position = m_PositionToFollow;
			
			// Test for arrival
			float sqrDistance = m_PositionToFollow.SqrDistance(m_TargetPosition);
			
			if ( sqrDistance < s_TweenEpsilon ) {
				// Stop it. 
				m_IsTweening = false;
				// clamp it in place.
				m_Transform.position = m_TargetPosition;
				if (OnTweenCompleted != null) {
					OnTweenCompleted();
				}
				if (m_OnTweenCompletedOnce != null) {
					// Cleared before the call, so a callback that starts a new tween can register
					// a new one-shot callback.
					System.Action callback = m_OnTweenCompletedOnce;
					m_OnTweenCompletedOnce = null;
					callback();
				}
			} 
		}
	}

	public void CancelTween( ) {
		m_IsTweening = false;
		m_OnTweenCompletedOnce = null;
	}
	
	static Vector3 GetCameraPosition( Vector3 a_LookAt, Quaternion a_CameraOrientation, float a_Height )
	{
		Vector3 backward = -(a_CameraOrientation * Vector3.forward);
		// ScaleVectorToY is expected to scale the backward direction so its Y becomes a_Height.
		return a_LookAt + backward.ScaleVectorToY(a_Height); // move back from the look-at point along the view direction up to the given height
	}
	
	public void TweenTo ( Vector3 a_LookAt, Quaternion a_Orientation, float a_Height, System.Action a_Callback = null ) {
		TweenTo( GetCameraPosition( a_LookAt, a_Orientation, a_Height ), a_Callback );
	}
	
	public void TweenTo( Vector3 a_Position, System.Action a_Callback = null ) {
		m_TargetPosition = a_Position;
		m_PositionToFollow = m_Transform.position;
		m_IsTweening = true;
		m_CurrentVelocty = Vector3.zero;
		// A null callback keeps any pending one-shot callback from an earlier tween.
		if (a_Callback != null) {
			m_OnTweenCompletedOnce = a_Callback;
		}
	}
	
	/// <summary>
	/// Jumps straight to the computed spot without tweening, and sets localPosition rather than
	/// position.
	/// </summary>
	public void MoveTo( Vector3 a_LookAt, Quaternion a_Orientation, float a_Height)
	{
		m_TargetPosition = GetCameraPosition( a_LookAt, a_Orientation, a_Height );
		m_Transform.localPosition = m_TargetPosition;
	}
	
}
