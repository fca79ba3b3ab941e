using System;
using UnityEngine;

/// <summary>
/// Tells whether its object is on screen: inside the main camera's view (in front of it and within
/// the viewport), checked each frame; with no main camera it counts as visible.
/// </summary>
public class CheckFrustum : MonoBehaviour
{
	public event Action<bool> VisibilityChangedEvent;

	private bool m_Visible;

	public bool Visible
	{
		get { return m_Visible; }
	}

	private void Awake()
	{
		m_Visible = IsInView();
	}

	private void LateUpdate()
	{
		bool visible = IsInView();
		if (visible != m_Visible)
		{
			m_Visible = visible;
			if (VisibilityChangedEvent != null)
			{
				VisibilityChangedEvent(visible);
			}
		}
	}

	private bool IsInView()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return true;
		}
		Vector3 viewport = camera.WorldToViewportPoint(transform.position);
		return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
	}
}
