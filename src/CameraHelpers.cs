/*
 * Moves the main camera by the previous world position minus the current one, following a drag.
 */
using UnityEngine;

public static class CameraHelpers
{
	public static void Pan( Vector3 a_WorldPosition, Vector3 a_WorldPositionPrevious ) {
		Vector3 difference = a_WorldPositionPrevious - a_WorldPosition;
		Camera.main.transform.position += difference;
	}
}
