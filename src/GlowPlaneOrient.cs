/*
 * Turns this object each frame to face the camera and match its up direction, using the main
 * camera when none is assigned.
 */
using UnityEngine;

public class GlowPlaneOrient : MonoBehaviour {
	
	public Camera m_Camera;
	
	void Start ()
	{
		if(!m_Camera)
		{
			m_Camera = Camera.main;
		}
	}
	
	void Update ()
	{
		transform.rotation = Quaternion.LookRotation(-m_Camera.transform.forward, m_Camera.transform.up);
		
		float cameraDist = (m_Camera.transform.position - transform.position).sqrMagnitude;
		float falloff = cameraDist*0.0f;
		transform.GetChild(0).renderer.material.color = new Color(0.0f, 0.0f, 0.0f, falloff);
	}
}
