using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Post-processing of assets loaded from asset bundles.
/// </summary>
public static class DependencyTrackingUtils
{
	/// <summary>
	/// Readies a_Asset, loaded from a_Bundle, then calls a_Done. Assets here reference nothing
	/// outside their bundle, so it is ready as loaded and a_Done is called at once.
	/// </summary>
	public static IEnumerator ProcessDependencies(UnityEngine.Object a_Asset, AssetBundle a_Bundle, MonoBehaviour a_Host, Action a_Done)
	{
		Utils.SafeCall(a_Done);
		yield break;
	}
}
