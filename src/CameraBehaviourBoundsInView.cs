/*
 * Eases the camera so that a ground-plane rectangle stays within fractional screen margins of
 * Camera.main. Each allowed Update projects the rectangle's four corners to screen space, takes
 * the worst overshoot per axis, turns it into a ground offset and SmoothDamps toward it; SetBounds
 * sets the rectangle.
 */
using UnityEngine;

public class CameraBehaviourBoundsInView {
	Vector3 m_WorldBoundsCenter;
	/// <summary>
	/// Used as a full size: each corner lies half of its x and z components away from the center.
	/// </summary>
	Vector3 m_WorldBoundExtends;
	
	Transform m_CameraTransform;
	
	/// <summary>
	/// Screen fractions, from 0 at the left and bottom edges to 1 at the right and top edges.
	/// </summary>
	float m_CameraBoundsFractionTop;
	float m_CameraBoundsFractionBottom;
	float m_CameraBoundsFractionLeft;
	float m_CameraBoundsFractionRight;

	float m_SmoothTime;
	Vector3 m_Velocity = Vector3.zero;
	
	public CameraBehaviourBoundsInView(Transform a_CameraTransform, float a_Top, float a_Left, float a_Bottom, float a_Right, float a_SmoothTime) {
		m_CameraTransform = a_CameraTransform;

		m_CameraBoundsFractionTop = a_Top;
		m_CameraBoundsFractionBottom = a_Bottom;
		m_CameraBoundsFractionLeft = a_Left;
		m_CameraBoundsFractionRight = a_Right;
		
		m_SmoothTime = a_SmoothTime;
	}
	
	/// <summary>
	/// Per axis, how far the point must move on screen to get back inside the margins, zero when
	/// inside; x 0.95 with Right 0.9 gives -0.05.
	/// </summary>
	Vector2 GetBoundsExceedVector(Vector2 a_Point) { // inputs are in [0,1] space, not pixels or signed units. 
		Vector2 correction = Vector3.zero;
		// x
		if (a_Point.x > m_CameraBoundsFractionRight) {
			correction.x = m_CameraBoundsFractionRight - a_Point.x;
		} else if (a_Point.x < m_CameraBoundsFractionLeft) {
			correction.x = m_CameraBoundsFractionLeft - a_Point.x;
		}
		// y
		if ( a_Point.y > m_CameraBoundsFractionTop ) {
			correction.y = m_CameraBoundsFractionTop - a_Point.y;
		} else if (a_Point.y < m_CameraBoundsFractionBottom) {
			correction.y = m_CameraBoundsFractionBottom - a_Point.y;
		}
		return correction;
		
	}
	
	Vector3 GetBoundsExceedVector(Camera a_Camera ) {
		Vector2[] corners = new Vector2[]{
			new Vector2(0,0),
			new Vector2(0,0),
			new Vector2(0,0),
			new Vector2(0,0)
		};
		
		// For all corners of the box, see if they are on the screen, if not, note down the screen offset at each corner.
		 
		for (int i=0;i<4;i++) {
			Vector3 corner = m_WorldBoundsCenter;
			// For i = 0..3, i%2 and i/2 give the signs (-,-), (+,-), (-,+), (+,+), one per corner.
			corner.x += m_WorldBoundExtends.x*0.5f * (2*(i%2)-1);
			corner.z += m_WorldBoundExtends.z*0.5f * (2*(i/2)-1);
			corners[i] = a_Camera.WorldToScreenPoint(corner); // x is [0,ScreenWidth], y is [0, ScreenHeight] - scale to [0,1]
			corners[i].x /= a_Camera.pixelWidth;
			corners[i].y /= a_Camera.pixelHeight;
		}
		
		Vector2 actual = Vector2.zero;
		foreach (Vector2 corner in corners) {
			Vector2 exceed = GetBoundsExceedVector(corner);
			// Keeps the signed overshoot of largest magnitude per axis over all corners, so the
			// worst corner drives the correction.
			if (Mathf.Abs(exceed.x) > Mathf.Abs(actual.x)) {
				actual.x = exceed.x;
			}
			if (Mathf.Abs(exceed.y) > Mathf.Abs(actual.y)) {
				actual.y = exceed.y;
			}
		}
		
		actual.x *= a_Camera.pixelWidth;
		actual.y *= a_Camera.pixelHeight;
		
		// The screen center and the center shifted by the overshoot, both at depth 10, are
		// projected to y = 0; their difference is the ground move that offsets that screen shift.
		Vector3 mid = new Vector3(0.5f * a_Camera.pixelWidth, 0.5f * a_Camera.pixelHeight, 10);
		Vector3 midWorld = a_Camera.ScreenToWorldPoint(mid);
		Vector3 absProj = ProjectionUtility.ProjectPointOnXZPlane(midWorld, a_Camera.transform.position, 0);
		
		Vector3 delProj = mid;
		delProj.x += actual.x;
		delProj.y += actual.y;
		
		Vector3 delPointWorld = a_Camera.ScreenToWorldPoint(delProj);
		Vector3 delProjPoint = ProjectionUtility.ProjectPointOnXZPlane(delPointWorld, a_Camera.transform.position, 0);
		
		Vector3 real = absProj - delProjPoint;
		
		return real;
	}
	
	public bool IsControlling() {
		return true;
	}
	
	public void Update(bool a_AllowControl = false) {
		if (a_AllowControl) {
			Vector3 correctionDelta = GetBoundsExceedVector( Camera.main );
			
			Vector3 target = m_CameraTransform.position + correctionDelta;
			// The offset is recomputed from the current view each frame, so the pull eases off as
			// the overshoot shrinks.
			m_CameraTransform.position = Vector3.SmoothDamp( m_CameraTransform.position, target, ref m_Velocity, m_SmoothTime);
		}
		else {
			// Cleared so that a later pull starts from rest.
			m_Velocity = Vector3.zero;
		}
	}
	
	public void SetBounds(Vector3 a_BoundsCenter, Vector3 a_BoundsExtends) {
		m_WorldBoundsCenter = a_BoundsCenter;
		m_WorldBoundExtends = a_BoundsExtends;
	}
}
