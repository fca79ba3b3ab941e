/*
 * Handle data: two control points and a camera offset that paths blend.
 */
using UnityEngine;
[ExecuteInEditMode]
public class BezierHandle : MonoBehaviour {

	public Vector3 m_controlPoint0;

	public Vector3 m_controlPoint1; 
	public Vector3 m_CameraOffset;
}
