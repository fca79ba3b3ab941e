/*
 * Integer grid coordinates with value equality: two instances with the same x and y compare equal
 * and hash alike, so they can serve as dictionary keys. The Vector2 constructor turns float
 * positions into grid coordinates.
 */
using UnityEngine;

/// <summary>
/// A pair of integer grid coordinates.
/// </summary>
public struct IntVector2
{
	public int x;
	public int y;

	public static IntVector2 zero
	{
		get { return new IntVector2(0, 0); }
	}

	public IntVector2(int a_X, int a_Y)
	{
		x = a_X;
		y = a_Y;
	}

	/// <summary>Truncates the components; callers pass values already rounded.</summary>
	public IntVector2(Vector2 a_Vector)
	{
		// The cast truncates toward zero, so (2.7, -1.5) becomes (2, -1).
		x = (int)a_Vector.x;
		y = (int)a_Vector.y;
	}

	public static IntVector2 operator -(IntVector2 a_Left, IntVector2 a_Right)
	{
		return new IntVector2(a_Left.x - a_Right.x, a_Left.y - a_Right.y);
	}

	public static bool operator ==(IntVector2 a_Left, IntVector2 a_Right)
	{
		return a_Left.x == a_Right.x && a_Left.y == a_Right.y;
	}

	public static bool operator !=(IntVector2 a_Left, IntVector2 a_Right)
	{
		return !(a_Left == a_Right);
	}

	public override bool Equals(object a_Other)
	{
		return a_Other is IntVector2 && this == (IntVector2)a_Other;
	}

	public override int GetHashCode()
	{
		return x * 397 ^ y;
	}
}
