using UnityEngine;

/// <summary>
/// Vector3 helpers.
/// </summary>
public static class Vector3Extensions
{
	/// <summary>Squared distance between the two points.</summary>
	public static float SqrDistance(this Vector3 a_From, Vector3 a_To)
	{
		return (a_To - a_From).sqrMagnitude;
	}

	/// <summary>a_Vector scaled so that its y becomes a_Height.</summary>
	public static Vector3 ScaleVectorToY(this Vector3 a_Vector, float a_Height)
	{
		return a_Vector * (a_Height / a_Vector.y);
	}
}
