/*
 * Holds the serialized list of mission routes; each RouteDescription names the scenes, lightmaps,
 * splines and main light that Mission loads for one route.
 */
using UnityEngine;
using System.Collections.Generic;

// Defines all the mission routes in the game.
public sealed class MissionList : MonoBehaviour
{
	public const int NumSplinePairs = 4;
	
	#region Inspector variables
	[SerializeField, HideInInspector] private List<RouteDescription> m_Routes;
	#endregion
	
	#region public fields
	public List<RouteDescription> Routes
	{
		get
		{
			return m_Routes;
		}
	}
	#endregion

	[System.Serializable]
	public sealed class RouteDescription
	{
		public string routeName;
		public string routeDescription;
		public string m_MainLightName = string.Empty;
		/// <summary>
		/// Normalized camera spline time for the standoff; Mission passes it to Squad.Init except
		/// for PVP and applies it directly for boss events.
		/// </summary>
		public float m_CameraStandoffNormalizedStart;
		public SplinePlayerPair[] SplinePairs;
		public string[] CameraSplineNames;
		public string[] SquadSplineNames;
		public List<string> staticScenes;
		public List<string> dynamicScenes;
		public List<string> lightmapPaths;
	}

	[System.Serializable]
	public sealed class SplinePlayerPair
	{
		public SplinePlayer cameraSplinePlayer;
		public SplinePlayer squadSplinePlayer;
	}
}
