/*
 * CreateFpsCounter has an empty body, and calls to it are dropped from builds without the DEBUG
 * symbol.
 */
using System.Diagnostics;

public sealed class FpsCounter : UnityEngine.MonoBehaviour
{
	[Conditional("DEBUG")]
	public static void CreateFpsCounter()
	{
	}
}
