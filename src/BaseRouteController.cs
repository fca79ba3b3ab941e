/*
 * Drives the squad and camera splines through the base's districts once PlayerBase reports it has
 * loaded. Init picks a random starting route and works out how far along the spline to start from
 * how many districts are still locked. It then registers markers: one on the camera that switches
 * its rotation mode, and one per unlocked district that reads that district's BaseRouteChooser. At
 * each district marker the chosen route is recorded on the squad, both splines are mirrored on X
 * for Down, and the camera's Z scale is set to match. m_RouteState tracks the route the splines
 * show, so they are re-flipped only when it changes.
 */
using System.Collections.Generic;
using static GameData;
using UnityEngine;

public class BaseRouteController : MonoBehaviour
{
	[SerializeField] private SplinePlayer m_SplinePlayerSquad;
	[SerializeField] private SplinePlayer m_SplinePlayerCamera;
	[SerializeField] private float        m_SplineCameraRouteUpZScale = 0.5f;
	[SerializeField] private float        m_SplineCameraRouteDownZScale = 0.75f;
	[SerializeField] private BaseRouteChooser[] m_RouteChoosers;
	private List<SplinePlayer> m_SplinePlayers;

	[SerializeField] private float m_DistrictDuration         = 0.22f;
	[SerializeField] private float m_StartTimeOffset          = 0.08f;
	[SerializeField] private float m_PreviousDistrictStartOffset = 0.5f;
	[SerializeField] private float m_DistrictSwitchOffset     = 0.1f;

	private EBaseRouteChoice m_RouteState = EBaseRouteChoice.Up;

	private void Awake()
	{		
		PlayerBase.OnPlayerBaseLoaded += Init;
	}

	private void Init(PlayerBase.EUsage a_Usage)
	{
		// get all districts
		PlayerBase playerBase = PlayerBase.GetPlayerBase();
		int        totalDistricts = playerBase.DistrictsTotalExcludingHQ;
		int        districtsUnlocked = playerBase.DistrictsUnlocked;
		int        remainingDistricts = totalDistricts - districtsUnlocked;

		m_SplinePlayers = new List<SplinePlayer>();
		m_SplinePlayers.Add(m_SplinePlayerCamera);
		m_SplinePlayers.Add(m_SplinePlayerSquad);

		// set the route to a random default
		if (UnityEngine.Random.Range(0, 2) == 1)
		{
			m_RouteState = EBaseRouteChoice.Down;
			foreach (SplinePlayer spline in m_SplinePlayers)
			{
				spline.FlipOnX(true);
			}
		}

		// compute startTime based on how many districts are left to unlock
		float startTime = 1f;
		// Example: 4 districts with 2 unlocked gives 2 × 0.22 = 0.44, then 0.08 − 0.22 × 0.5 =
		// −0.03 is added, so startTime is 0.41; with none left to unlock it stays 0.
		startTime = remainingDistricts * m_DistrictDuration;
		if (districtsUnlocked < totalDistricts)
		{
			startTime += m_StartTimeOffset - (m_DistrictDuration * m_PreviousDistrictStartOffset);
		}

		// skip beginning of spline (all districts that are unlocked already)
		m_SplinePlayerSquad.OnPlay += () =>
		{
			// The start offset is scaled by the squad's normalized end time for index 0 and by its
			// total length into an absolute time. That time is then turned back into a normalized
			// time for each spline, so both splines reach the same moment despite their different
			// lengths.
			float gostoopTimeWhenDistrictsUnlocked = m_SplinePlayerSquad.GetSplineNormalizedEndTime(0);
			float startTimeWhenUnlockDistricts = startTime * m_SplinePlayerSquad.TotalTimeLength;
			float pastTime = gostoopTimeWhenDistrictsUnlocked * startTimeWhenUnlockDistricts;

			foreach (SplinePlayer spline in m_SplinePlayers)
			{
				spline.SetNormalizedTime( pastTime / spline.TotalTimeLength );
			}
		};

		// rotation modes
		PostRotate           postRotate = Camera.main.GetComponent<PostRotate>();
		if (postRotate != null)
		{
			postRotate.enabled = MissionLoader.CurrentMission.MissionType != EMissionType.PVP;
		}

		PostFixedRotation    postFixedRotation = Camera.main.GetComponent<PostFixedRotation>();
		if (postFixedRotation != null)
		{
			postFixedRotation.enabled = MissionLoader.CurrentMission.MissionType == EMissionType.PVP;
		}

		// markers - camera 
		m_SplinePlayerCamera.OnInitialised += () =>
		{
			float cameraTimeOverview = m_SplinePlayerCamera.GetSplineNormalizedEndTime(0);
			m_SplinePlayerCamera.RegisterMarker(cameraTimeOverview, () =>
			{
				// At the normalized time GetSplineNormalizedEndTime(0) gives, the camera hands
				// over from fixed rotation to PostRotate and plays in absolute mode.
				postFixedRotation.enabled = false;
				postRotate.enabled = true;
				postFixedRotation.Apply();

				// Flipping the gostoop back since the PostFixedRotation uses global positions
				m_SplinePlayerCamera.FlipOnX(false);

				m_SplinePlayerCamera.Mode = SplinePlayer.ESplinePlayerMode.Absolute;
			});
		};

		// markers - squad
		m_SplinePlayerSquad.OnInitialised += () =>
		{
			//markers
			for (int districtIDIndex = 0; districtIDIndex < districtsUnlocked; ++districtIDIndex)
			{
				// Later districts get earlier markers: with 4 districts, index 0 falls at 0.08 + 3
				// × 0.22 + 0.022 = 0.762 and index 1 at 0.542.
				float districtNormalizedTime = m_StartTimeOffset + (totalDistricts - (districtIDIndex + 1)) * m_DistrictDuration + m_DistrictDuration * m_DistrictSwitchOffset;
				// The loop variable is copied so each marker closure keeps its own index instead
				// of sharing the loop's final value.
				int district = districtIDIndex;
				m_SplinePlayerSquad.RegisterMarker(districtNormalizedTime, () => { DistrictSwitchReached(district); m_RouteChoosers[district].HideChoices(); });
			}
		};


		SetupRouteChoosers();

		SetSplineZScale(m_RouteState);
	}


	private void SetupRouteChoosers()
	{
		PlayerBase playerBase = PlayerBase.GetPlayerBase();
		Structure road;
		for (int index = 0; index < m_RouteChoosers.Length; ++index)
		{
			// Chooser index 0 belongs to district 1, since district 0 is the HQ.
			District routeChooserDistrict = playerBase.Districts[index+1];

			EBaseRouteChoice savedChoice = EBaseRouteChoice.Up;
			if (routeChooserDistrict.FindStructure(EStructureType.Roadblock, out road))
			{
				// find out whether the structure is in 
				// up route or in down route
				int threshold = routeChooserDistrict.Grid.Height/2;
				savedChoice = road.GridPosition.y <= threshold ? EBaseRouteChoice.Down : EBaseRouteChoice.Up;
			}

			m_RouteChoosers[index].Init(savedChoice);
		}
	}

	private void DistrictSwitchReached(int a_DistrictIndex)
	{
		EBaseRouteChoice newRouteChoice = m_RouteChoosers[a_DistrictIndex].Choice;

		// The squad records the district index, which is the chooser index plus one.
		Mission.CurrentMission.Squad.SetDistrictRouteTaken(a_DistrictIndex + 1, newRouteChoice);

		// Set new output data 		
		if (newRouteChoice != m_RouteState)
		{
			foreach (SplinePlayer spline in m_SplinePlayers)
			{
				spline.FlipOnX(newRouteChoice == EBaseRouteChoice.Down);
			}

			SetSplineZScale(newRouteChoice);

			m_RouteState = newRouteChoice;
		}

		// add additional camera "zoom"
		PvPCameraZoomer zoomer = m_SplinePlayerCamera.GetComponent<PvPCameraZoomer>();
		zoomer.Play();
	}



	private void SetSplineZScale(EBaseRouteChoice a_RouteChoice)
	{
		Vector3 currentScale = m_SplinePlayerCamera.transform.localScale;
		currentScale.z = a_RouteChoice == EBaseRouteChoice.Down ? m_SplineCameraRouteDownZScale : m_SplineCameraRouteUpZScale;
		m_SplinePlayerCamera.transform.localScale = currentScale;
	}
}
