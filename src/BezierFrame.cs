/*
 * Holds one sampled point on a Bezier path: position, tangent direction and blended camera offset.
 */
using UnityEngine;
[ExecuteInEditMode]
public class BezierFrame
{
	public Vector3 m_position;

	public Vector3 m_direction;
	
	public Vector3 m_CameraOffset;
	
	public BezierFrame(Vector3 pos, Vector3 dir, Vector3 offset)
	{
		m_position = pos;
		m_direction = dir;
		m_CameraOffset = offset;
	}
}
