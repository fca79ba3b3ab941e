using UnityEngine;

/// <summary>
/// Clock of the VG library that ignores timeScale and pause.
/// </summary>
public static class VGTime
{
	/// <summary>Real seconds since start-up (Time.realtimeSinceStartup).</summary>
	public static float realtimeSinceStartup
	{
		get { return Time.realtimeSinceStartup; }
	}
}
