/// <summary>
/// Holder of the unit class indices: a class's index is its position in Game.xml's Classes
/// (0 Laser, 1 Rockets, 2 Bomb).
/// </summary>
public static class AvailableClass
{
	public enum EClassIndex
	{
		WHEELED,
		TRACKED,
		HOVERING
	}
}
