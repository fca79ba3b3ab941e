/*
 * Converts between pixel, unit [0,1] and signed [-1,1] screen coordinates of Camera.main, and maps
 * screen points onto a horizontal ground plane by extending the line from the camera through a
 * world point down to that plane's height.
 */
using UnityEngine;

public class ProjectionUtility
{
	static readonly Vector2[] s_ScreenCorners = 
	{
		new Vector2(-1, -1),
		new Vector2(-1, 1),
		new Vector2(1, 1),
		new Vector2(1, -1)
	};
	
	public static Vector3 ProjectPointOnXZPlane(Vector3 a_Point, Vector3 a_ProjectionOrigin, float a_XZPlaneY)
	{
		Vector3 ReturnValue = a_Point;
		
		float DeltaHeight = (a_XZPlaneY - a_Point.y);
		
		// Extends the line from origin through the point until y reaches the plane; origin
		// (0,10,0), point (1,9,0) and plane 0 give ratio 9 and (10,0,0). Points already on the
		// plane return unchanged.
		if (Mathf.Abs(DeltaHeight) > float.Epsilon)
		{
			// the vector we rotate
			Vector3 delta = a_Point - a_ProjectionOrigin;
			
			// Make it end with deltaHeight
			float ratio = DeltaHeight / delta.y;
			
			ReturnValue = ReturnValue + delta * ratio;
		}
		
		return ReturnValue;
	}

	public static Vector3 GetGroundIntersectionPosition(Ray a_Ray, float a_YValue = 0f)
	{
		// Solves origin.y + distance * direction.y = a_YValue for distance.
		float distance = (a_YValue - a_Ray.origin.y) / a_Ray.direction.y;
		return a_Ray.origin + (a_Ray.direction * distance);
	}

	public static float UnitToSignedUnit(float a_Unit)
	{
		return a_Unit * 2.0f - 1.0f;
	}
	
	public static float SignedUnitToUnit(float a_ScreenSpaceUnit)
	{
		return (a_ScreenSpaceUnit + 1.0f) * 0.5f;
	}
	
	public static Vector2 ConvertScreenPixelsToScreenSpace(Vector2 a_ScreenPixels)
	{
		return new Vector2(
			UnitToSignedUnit(a_ScreenPixels.x / Camera.main.pixelWidth), 
			UnitToSignedUnit(a_ScreenPixels.y / Camera.main.pixelHeight)
		);
	}
	
	public static Vector2 ConvertScreenSpaceToScreenPixels(Vector2 a_ScreenSpace)
	{
		return new Vector2(
			SignedUnitToUnit(a_ScreenSpace.x) * Camera.main.pixelWidth, 
			SignedUnitToUnit(a_ScreenSpace.y) * Camera.main.pixelHeight
		);
	}
	
	public static Vector3 GetWorldGroundPosition(Vector2 a_ScreenSpacePosition)
	{
		Camera TargetCamera = Camera.main;
		
		// Depth 10 only picks a world point on the pixel's ray; the projection to y = 0 makes the
		// result independent of it.
		Vector3 ScreenPointWithZ = ConvertScreenSpaceToScreenPixels(a_ScreenSpacePosition);
		ScreenPointWithZ.z = 10f;
		Vector3 CursorWorldPosition = TargetCamera.ScreenToWorldPoint(ScreenPointWithZ);
		
		return ProjectPointOnXZPlane(CursorWorldPosition, TargetCamera.transform.position, 0f);
	}
	
	public static Vector3[] GetProjectedCameraCornersInWorldSpace(Camera a_Camera) {
		Vector3[] corners = new Vector3[4];
		// 4 corners of the screen in clockwise order. 
		// lower left = (-1, -1), upper left = (-1,1), upper right = (1,1), lower right = (1,-1)
		int i = 0;
		// Corner order follows s_ScreenCorners: lower left, upper left, upper right, lower right.
		foreach (Vector2 corner in s_ScreenCorners) {
				Vector3 ScreenPointWithZ = new Vector3(SignedUnitToUnit(corner.x) * a_Camera.pixelWidth, SignedUnitToUnit(corner.y) * a_Camera.pixelHeight, 10f);
				corners[i] = ProjectPointOnXZPlane(a_Camera.ScreenToWorldPoint(ScreenPointWithZ), a_Camera.transform.position, 0f);
			i++;
		}
		return corners;
	}
}
