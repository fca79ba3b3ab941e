using System;

/// <summary>
/// The start: does the engine's part for the game's first scene (filled in by the issue on the start).
/// </summary>
public static class Program
{
	public static int Main(string[] a_Args)
	{
		Console.WriteLine("Host: the StartupScene builder is not written yet.");
		return 0;
	}
}
