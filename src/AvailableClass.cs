/// <summary>
/// Holder of the unit class indices: a class's index is its position in Game.xml's Classes,
/// WHEELED 0, TRACKED 1 and HOVERING 2.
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
