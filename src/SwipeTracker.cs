/*
 * Sorts a finished gesture into a left or right swipe, or none. Start begins tracking, Update adds
 * elapsed time and records the latest position, and Finish evaluates the gesture and resets.
 * Cancel drops the gesture, so the next Finish returns None.
 */
using UnityEngine;

public class SwipeTracker
{
	public enum SwipeKind
	{
		None,
        SwipeRight,
        SwipeLeft
	}

	private const float m_SwipeSpeed = 1.5f;
	private const float m_MaxSwipeTime = 0.2f;
	private const float m_MinimumSwipeSpeed = 2.0f;

	private bool 				m_IsSwipe;
	private float				m_SwipeTime;
	private Vector2				m_SwipePositionStart;
	private Vector2				m_SwipePositionEnd;

	public SwipeTracker()
	{
		m_IsSwipe = false;
	}

	public void 					Start( Vector2 a_TouchPosition )
	{
		m_IsSwipe = true;
		m_SwipeTime = 0.0f;
		m_SwipePositionStart = a_TouchPosition;
		m_SwipePositionEnd = a_TouchPosition;
	}

	public void						Update( float a_DeltaTime, Vector2 a_Position )
	{
		if( m_IsSwipe )
		{
			m_SwipeTime+= a_DeltaTime;
			m_SwipePositionEnd = a_Position;
		}
	}

	public void 					Cancel()
	{
		m_IsSwipe = false;
	}

	public SwipeKind 				Finish()
	{
		SwipeKind swipeKind = SwipeKind.None;
		// Only gestures shorter than 0.2 seconds count; requiring time above zero also prevents a
		// division by zero below.
		if( m_IsSwipe && m_SwipeTime > 0.0f && m_SwipeTime < m_MaxSwipeTime )
		{
			// get screen DPI and clamp it, if it's 0
			float clamp = Screen.dpi;
			// Screen.dpi is zero when the density is unknown, so 50 is used to keep distances in
			// inches.
			if (clamp == 0.0f) clamp = 50.0f;

			float swipeDistanceHorizontal = Mathf.Abs( m_SwipePositionStart.x - m_SwipePositionEnd.x ) / clamp;
			float swipeDistanceVertical   = Mathf.Abs( m_SwipePositionStart.y - m_SwipePositionEnd.y ) / clamp;
			// For example, 100 pixels at 50 dpi is 2 inches; over 0.1 seconds that is 20 inches
			// per second, above the minimum of 2.
			float swipeSpeed = swipeDistanceHorizontal / m_SwipeTime;

			if( swipeDistanceHorizontal > swipeDistanceVertical && swipeSpeed > m_MinimumSwipeSpeed )
			{
				// A finger moving toward larger x makes this negative, which yields SwipeLeft.
				if (m_SwipePositionStart.x - m_SwipePositionEnd.x < 0.0f)
				{
					swipeKind = SwipeKind.SwipeLeft;
				}
				else
				{
					swipeKind = SwipeKind.SwipeRight;
				}
			}
	    }
		m_IsSwipe = false;

		return swipeKind;
	}
}
