// Stand-in of the audio toolkit plugin (see README): its ObjectPoolController, a small replacement written from
// src's callers (Mission and LoadLevelUtil hand objects back through Destroy). It keeps no pool.
using UnityEngine;

/// <summary>
/// Hands objects back; with no pool kept, that destroys them.
/// </summary>
public static class ObjectPoolController
{
	public static void Destroy(GameObject a_Object)
	{
		Object.Destroy(a_Object);
	}
}
