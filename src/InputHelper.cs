/*
 * Reads a touch or the left mouse button as a cursor, either in signed screen space from -1 to 1
 * or as its ground point at y = 0; both report false with a zero output when nothing is pressed.
 */
using UnityEngine;

public class InputHelper
{
	public static bool GetCursorScreenSpacePosition(out Vector2 a_CursorPositionScreenSpace, int a_Index = 0)
	{
		bool Available = false;
		
		if (Input.touchCount >= a_Index + 1)
		{
			Touch CurrentTouch = Input.GetTouch(a_Index);
			a_CursorPositionScreenSpace = ProjectionUtility.ConvertScreenPixelsToScreenSpace(CurrentTouch.position);
			Available = true;
		}
		else if (Input.GetMouseButton(0) && a_Index == 0)
		{
			a_CursorPositionScreenSpace = ProjectionUtility.ConvertScreenPixelsToScreenSpace(Input.mousePosition);
			Available = true;
		}
		else
		{
			a_CursorPositionScreenSpace = Vector2.zero;
		}
		
		return Available;
	}
	
	public static bool GetCursorWorldGroundPosition(out Vector3 a_CursorPositionWorldSpace, int a_Index = 0)
	{
		Vector2 ScreenSpacePos;
		bool Available = false;
		
		if (GetCursorScreenSpacePosition(out ScreenSpacePos, a_Index))
		{
			a_CursorPositionWorldSpace = ProjectionUtility.GetWorldGroundPosition(ScreenSpacePos);
			Available = true;
		}
		else
		{
			a_CursorPositionWorldSpace = Vector3.zero;
		}
		
		return Available;
	}
}
