using System;
using UnityEngine;

/// <summary>
/// The start: `--local` (offline server) or `--server URL`. Builds StartupScene, runs frames until the game has
/// loaded its next scene or the frame limit passes, printing the log, then quits the application; exits 0 when the next scene was reached.
/// </summary>
public static class Program
{
	private const int c_MaxFrames = 3000;

	public static int Main(string[] a_Args)
	{
		string serverURL;
		if (a_Args.Length == 1 && a_Args[0] == "--local")
		{
			serverURL = null;
		}
		else if (a_Args.Length == 2 && a_Args[0] == "--server")
		{
			serverURL = a_Args[1];
		}
		else
		{
			Console.Error.WriteLine("usage: Host --local | --server URL");
			return 2;
		}
		StartupSceneHost.Register(serverURL);
		string reached = StartupSceneHost.Run(c_MaxFrames);
		// The process ends here, as when the player closes the app: scripts get OnApplicationQuit, PlayerPrefs are saved.
		Application.Quit();
		return reached != null ? 0 : 1;
	}
}
