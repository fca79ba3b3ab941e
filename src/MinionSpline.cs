using UnityEngine;

/// <summary>
/// A path a boss fight's minion drives along: Play hands the spawned unit to a SplinePlayer of its
/// own that runs this spline's clips on it, and removes that player when the run ends or the minion
/// dies.
/// </summary>
public class MinionSpline : MonoBehaviour
{
	[SerializeField]
	private SplinePlayer.SplineAnimationSequence[] m_SplineAnimations;

	public void Play(Transform a_Unit)
	{
		GameObject playerObject = new GameObject(name + "_Player");
		playerObject.transform.parent = a_Unit.parent;
		SplinePlayer splinePlayer = playerObject.AddComponent<SplinePlayer>();
		splinePlayer.m_SplineAnimations = m_SplineAnimations;
		splinePlayer.m_ShowSpline = false;
		SplinePlayer.AnimatedObjectSettings settings = new SplinePlayer.AnimatedObjectSettings();
		settings.m_ObjectTransform = a_Unit;
		splinePlayer.m_ObjectsToAnimate = new SplinePlayer.AnimatedObjectSettings[] { settings };

		splinePlayer.OnFinishedPlaying += delegate
		{
			RemovePlayer(playerObject);
		};
		UnitShielding shielding = a_Unit.GetComponent<UnitShielding>();
		if (shielding != null)
		{
			shielding.EventUnitDied += delegate
			{
				RemovePlayer(playerObject);
			};
		}

		splinePlayer.Init();
		splinePlayer.Play();
	}

	private static void RemovePlayer(GameObject a_PlayerObject)
	{
		if (a_PlayerObject != null)
		{
			Destroy(a_PlayerObject);
		}
	}
}
