/// <summary>
/// Returns a_Percentage percent of a_Input with integer maths, multiplying first and then
/// truncating. For example, GetPercent(250, 15) = 3750 / 100 = 37.
/// </summary>
public static class MathFunctions
{
	public static int GetPercent(int a_Input, int a_Percentage)
	{
		return a_Input * a_Percentage/100;
	}
}
