using UnityEngine;

/// <summary>
/// Holds the two finger positions of a pinch, matched to the fingers by their IDs. A mouse mode
/// fakes two points around a reference position.
/// </summary>
public class PinchTrackingData
{
	// values to emulate horizontal pinching with mouse
	private const float m_MousePinchSimulationX = 10.0f;
	// values to emulate vertical pinching with mouse
	private const float m_MousePinchSimulationY = 50.0f;
	private const float m_MousePinchSimulationSpeedFactor = 0.3f;
	// invalid finger id
	private const int m_InvalidFingerId = -1;

	// internal variables
	private int 				m_FingerId1;
	private int					m_FingerId2;
	private Vector3				m_StartingMousePosition;
	
	private Vector2				m_Position1;
	private Vector2				m_Position2;
	private bool				m_IsMouseInput;

	// ctor
	public PinchTrackingData()
	{
	}

	public Vector2 Position1
	{
		get
		{
			return m_Position1;
		}
	}
	
	public Vector2 Position2
	{
		get
		{
			return m_Position2;
		}
	}

	// grabs values of exactly two currently touching fingers
	public void StartTracking()
	{
		if( Input.touchCount >= 2 )
		{
			Touch touch = Input.GetTouch( 0 );
			m_FingerId1 = touch.fingerId;
			m_Position1 = touch.position;

			touch = Input.GetTouch( 1 );
			m_FingerId2 = touch.fingerId;
			m_Position2 = touch.position;

			m_IsMouseInput = false;
			m_StartingMousePosition = Vector3.zero;
		}
		else
		{
			Debug.LogError("No valid input for StartTracking");
		}
	}

	// updates tracking for previously stored fingers
	// returns true if both fingers are still touching.
	public bool	UpdateTracking()
	{
		bool isStillPinching = false;
		// This branch runs only if m_IsMouseInput is true; StartTracking always sets it to false.
		if( m_IsMouseInput )
		{
			if( Input.GetMouseButton(1) )
			{
				SetEmulatedPosition( Input.mousePosition, m_StartingMousePosition );
				isStillPinching = true;
			}
		}
		else
		{
			// Find finger with given ID and store position
			int Index1 = m_InvalidFingerId;
			int Index2 = m_InvalidFingerId;
			for( int Run=0; Run<Input.touchCount; ++Run )
			{
				Touch CurrentTouch = Input.GetTouch(Run);
				if( CurrentTouch.fingerId == m_FingerId1 )
				{
					m_Position1 = CurrentTouch.position;
					Index1 = Run;
				}
				else if( CurrentTouch.fingerId == m_FingerId2 )
				{
					m_Position2 = CurrentTouch.position;
					Index2 = Run;
				}
			}

			// Both stored fingers must still be down. One lifted finger ends the pinch, even if
			// other fingers remain.
			isStillPinching = Index1 >= 0 && Index2 >= 0;
		}

		return isStillPinching;
	}

	private void	SetEmulatedPosition( Vector3 a_MousePosition, Vector3 a_ReferencePosition )
	{
		m_StartingMousePosition = a_ReferencePosition;
		// Vertical spread grows with vertical mouse movement and never drops below zero. For
		// example, moving the mouse 100 px up gives 50 + 0.3 * 100 = 80 px each side; moving it
		// 200 px down gives max(50 - 60, 0) = 0.
		float YDist = Mathf.Max( m_MousePinchSimulationY + m_MousePinchSimulationSpeedFactor *(a_MousePosition.y - a_ReferencePosition.y), 0.0f );
		m_Position1.x = a_ReferencePosition.x - m_MousePinchSimulationX;
		m_Position1.y = a_ReferencePosition.y - YDist;
		m_Position2.x = a_ReferencePosition.x + m_MousePinchSimulationX;
		m_Position2.y = a_ReferencePosition.y + YDist;
	}
}
