/*
 * Runs a timed district-unlocking sequence. Every step starts at once as its own coroutine and
 * waits its own serialized delay, counted from the call. The inspector times alone set the order:
 * fog fade, destructible collapse, headquarters upgrade, road and terrain rebuild, optional camera
 * animations and the finished callback. The coroutines run on this component, so deactivating or
 * destroying its GameObject stops any steps still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistrictUnlockingSequenceManager : MonoBehaviour
{
	#region Public methods
	/// <summary>
	/// With the default times, the collapses run from 3 to 7 seconds, the headquarters upgrades at
	/// 6, the rebuild happens at 10 and a_Finished fires at 14. a_Finished does not wait for the
	/// camera or fog steps, so their times must fit within m_TotalSequenceDuration.
	/// </summary>
	public void StartSequence(Vector3 a_CameraAnimationOffset, Vector3 a_DistrictCenter, BaseEditorCameraController a_CameraController, Animation a_FogFadingAnimation, Action a_RebuildRoadAndTerrain, List<StructureDestructible> a_Destructibles, Action a_UpgradeHeadquarters, Action a_Finished)
	{
		StartCoroutine(FadeOutFogThenDisableItsGameObject(a_FogFadingAnimation));
		StartCoroutine(WaitAndExecuteAction(m_RebuildTerrainAndRoadAtTime, () => a_RebuildRoadAndTerrain()));
		// Starting a second coroutine here makes the staggered collapse begin at
		// m_DestroyDestructiblesAtTime instead of at the call.
		StartCoroutine(WaitAndExecuteAction(m_DestroyDestructiblesAtTime, () => StartCoroutine(DestroyDestructibles(a_Destructibles))));
		StartCoroutine(WaitAndExecuteAction(m_UpgradeHeadquartersAtTime, a_UpgradeHeadquarters));
		StartCoroutine(WaitAndExecuteAction(m_TotalSequenceDuration, () => a_Finished()));

		if(m_CameraAnimations.Length > 0)
		{
			StartCoroutine(WaitAndExecuteAction(m_AnimateCameraAtTime, () => StartCoroutine(AnimateCamera(a_CameraController, a_CameraAnimationOffset, a_DistrictCenter))));
		}
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Plays each clip in turn for its configured duration. The district offset is applied only to
	/// clips marked as relative. Afterwards the camera leaves animation mode and is aimed at the
	/// district centre at the set zoom.
	/// </summary>
	IEnumerator AnimateCamera(BaseEditorCameraController a_CameraController, Vector3 a_Offset, Vector3 a_DistrictCenter)
	{
		a_CameraController.BeginAnimationMode(true);

		foreach(var settings in m_CameraAnimations)
		{
			a_CameraController.PlayAnimationOnCamera(settings.m_AnimationClip, settings.m_IsRelativeToDistrict ? a_Offset : Vector3.zero);
			yield return new WaitForSeconds(settings.m_Duration);
		}

		a_CameraController.EndAnimationMode();

		a_CameraController.ResetRotation();
		a_CameraController.SetLookAt(a_DistrictCenter, m_CameraZoomLevelAfterAnimation);		
	}

	IEnumerator DestroyDestructibles(List<StructureDestructible> a_Destructibles)
	{
		// Only destructibles with locked visuals collapse, ordered left to right by x position.
		var collapsibles = a_Destructibles.FindAll(destr => destr.HasLockedVisuals);
		collapsibles.Sort((l, r) => (int)(l.transform.position.x - r.transform.position.x));

		// Spreads the collapses over the sequence duration: 4 seconds with 8 collapsibles gives
		// 0.5 seconds apart. With none, the loop does not run.
		var delay = m_DestructionSequenceDuration / collapsibles.Count;
		foreach(var collapsible in collapsibles)
		{
			collapsible.ExecuteUnlockingAnimation();
			yield return new WaitForSeconds(delay);
		}
	}

	IEnumerator FadeOutFogThenDisableItsGameObject(Animation a_FogFadingAnimation)
	{
		yield return new WaitForSeconds(m_FadeFogAtTime);

		a_FogFadingAnimation.Play();

		// Waits until the clip ends so that deactivating the fog does not cut the fade short.
		while(a_FogFadingAnimation.isPlaying)
		{
			yield return null;
		}

		a_FogFadingAnimation.gameObject.SetActive(false);
	}

	private IEnumerator WaitAndExecuteAction(float a_Time, Action a_Action)
	{
		yield return new WaitForSeconds(a_Time);
		a_Action();
	}

	#endregion

	#region Privates members

	[Serializable]
	class CameraAnimationSettings
	{
		public float m_Duration;
		public AnimationClip m_AnimationClip;
		public bool m_IsRelativeToDistrict;
	}

	[SerializeField] float m_FadeFogAtTime;
	[SerializeField] float m_AnimateCameraAtTime;
	[SerializeField] float m_CameraZoomLevelAfterAnimation;
	[SerializeField] CameraAnimationSettings[] m_CameraAnimations;
	[SerializeField] float m_DestroyDestructiblesAtTime = 3f;
	[SerializeField] float m_DestructionSequenceDuration = 4f;
	[SerializeField] float m_RebuildTerrainAndRoadAtTime = 10f;
	[SerializeField] float m_UpgradeHeadquartersAtTime = 6f;
	[SerializeField] float m_TotalSequenceDuration = 14f;
	#endregion
}
