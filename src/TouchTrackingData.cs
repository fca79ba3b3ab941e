using UnityEngine;

/// <summary>
/// Follows a single finger by its ID, or the left mouse button when no finger is touching.
/// </summary>
public class TouchTrackingData
{
	// invalid finger id
	private const int m_InvalidFingerId = -1;

	// internal variables
	private int 				m_FingerId;
	private Vector2				m_Position;

	private bool				m_IsMouseInput;
	
	// ctor
	public TouchTrackingData()
	{
	}

	public Vector2 Position
	{
		get
		{
			return m_Position;
		}
	}

	// grabs initial data of currently touchhing finger
	public void StartTracking()
	{
		if( Input.touchCount > 0 )
		{
			Touch touch = Input.GetTouch(0);
			m_FingerId = touch.fingerId;
			m_Position = touch.position;
			m_IsMouseInput = false;
		}
		else if( Input.GetMouseButton(0) )
		{
			m_FingerId = m_InvalidFingerId;
			m_Position.x = Input.mousePosition.x;
			m_Position.y = Input.mousePosition.y;
			m_IsMouseInput = true;
		}
		else
		{
			Debug.LogError("No valid input for StartTracking");
		}
	}
	
	// updates tracking for previously stored finger
	// returns true if finger is still touching.
	public bool	UpdateTracking()
	{
		bool isStillTouching = false;
		if( m_IsMouseInput )
		{
			if( Input.GetMouseButton(0) )
			{
				m_Position.x = Input.mousePosition.x;
				m_Position.y = Input.mousePosition.y;
				isStillTouching = true;
			}
		}
		else
		{
			// Find finger with given ID and store position
			for( int Run=0; Run<Input.touchCount; ++Run )
			{
				Touch CurrentTouch = Input.GetTouch(Run);
				if( CurrentTouch.fingerId == m_FingerId )
				{
					m_Position = CurrentTouch.position;
					isStillTouching = true;
					break;
				}
			}
		}
		return isStillTouching;
	}
}
