/*
 * Drives the selection, moving, invalid and upgrade visuals of one structure. Init must run first:
 * it caches the upgrade and outline animations, hides them and derives the arrow and blueprint
 * scales, and Update does nothing until then. SetInteractionState picks one of four visual
 * setters. Each setter starts appear, vanish or speed-change clips and records a separate
 * animation state for the outline, the arrow and the blueprint. Update polls the Animation
 * components each frame and advances those states when clips end, returning the pooled arrow and
 * blueprint once their vanish finishes. ShowUpgradeAnimations stores two one-shot callbacks:
 * model-swap fires when any upgrade clip passes m_UpgradeModelSwapTime, and done fires on the
 * first frame in which no tracked animation is playing.
 */
using System;
using UnityEngine;

public class InteractionAnimations : MonoBehaviour 
{
	#region Serialized members

	[SerializeField]
	private GameObject m_UpgradeGameObject;

	[SerializeField]
	private Transform m_UpgradeArrows;

	[SerializeField]
	private float m_UpgradeModelSwapTime = 1.27f;

	[SerializeField]
	private GameObject m_OutlineGameObject;

	[SerializeField]
	private AnimationClip m_OutlineAppearAnimation;

	[SerializeField]
	private AnimationClip m_OutlineVanishAnimation;

	[SerializeField]
	private GameObject m_ArrowPrefab;

	[SerializeField]
	private AnimationClip m_ArrowAppearAnimation;

	[SerializeField]
	private AnimationClip m_ArrowVanishAnimation;

	[SerializeField]
	private AnimationClip m_ArrowMoveAnimation_Normal;

	[SerializeField]
	private AnimationClip m_ArrowMoveAnimation_Fast;

	[SerializeField]
	private AnimationClip m_CircleMoveAnimation_Normal;

	[SerializeField]
	private AnimationClip m_CircleMoveAnimation_Fast;

	[SerializeField]
	private GameObject m_BlueprintPrefab;

	[SerializeField]
	private Texture m_BlueprintTexture_2x2;

	[SerializeField]
	private Texture m_BlueprintTexture_2x2_Invalid;

	[SerializeField]
	private Texture m_BlueprintTexture_3x3;

	[SerializeField]
	private Texture m_BlueprintTexture_3x3_Invalid;

	[SerializeField]
	private AudioPlayer m_AudioPlayer;

	#endregion // Serialized members

	#region Private types

	/// <summary>
	/// Requested state, set from outside through SetInteractionState; each value maps to one visual
	/// setter.
	/// </summary>
	public enum EInteractionState
	{
		None,
		Selected,
		Moving,
		Invalid
	}

	/// <summary>
	/// Progress tracked separately for the outline, the arrow and the blueprint. Appearing and
	/// Vanishing mark clips that are still running, which Update resolves into a resting state or
	/// None.
	/// </summary>
	private enum EAnimationState
	{
		None,
		Appearing,
		Selected,
		Moving,
		Invalid,
		Vanishing
	}
	#endregion // Private types

	#region Private fields

	/// <summary>
	/// Its Definition supplies the width and type read in Init, InstantiatePrefab and
	/// SetBlueprintVisuals, so Init must run before any state change.
	/// </summary>
	private Structure m_OwnerStructure;

	/// <summary>
	/// Pooled instances, null while not shown. They are cleared by TryDisable or by the release
	/// check CanReturnToPool.
	/// </summary>
	private VGPoolableObject m_Arrow;
	private VGPoolableObject m_Blueprint;

	/// <summary>
	/// The upgrade and outline arrays are filled once in Init. The arrow and blueprint arrays are
	/// refilled from each newly instantiated object.
	/// </summary>
	private Animation[] m_UpgradeAnimations;
	private Animation[] m_OutlineAnimations;
	private Animation[] m_ArrowVisualAnimations;
	private Animation[] m_ArrowMovementAnimations;
	private Animation[] m_CircleMovementAnimations;
	private Animation[] m_BlueprintAppearAnimations;
	private Animation m_BlueprintVanishAnimation;

	private GameObject m_BlueprintSkinnedMesh;
	private GameObject m_BlueprintStaticMesh;
	private SkinnedMeshRenderer m_BlueprintSkinnedRenderer;
	private MeshRenderer		m_BlueprintRenderer;

	/// <summary>
	/// One-shot callbacks: each is invoked at most once and then cleared by its RaiseAndClear
	/// method.
	/// </summary>
	private Action m_OnUpgradeDone;
	private Action m_OnUpgradeModelSwap;

	private EInteractionState m_InteractionState = EInteractionState.None;
	private EAnimationState m_OutlineAnimationState = EAnimationState.None;
	private EAnimationState m_ArrowAnimationState = EAnimationState.None;
	private EAnimationState m_BlueprintAnimationState = EAnimationState.None;

	private bool m_IsInitialized = false;

	/// <summary>
	/// Both stay 1 until Init derives them from the structure width.
	/// </summary>
	private float m_ArrowScale = 1.0f;
	private float m_BluePrintScale = 1.0f;
	#endregion // Private fields

	#region Methods

	/// <summary>
	/// Must run before SetInteractionState, since the setters and Update rely on the owner and the
	/// caches set here.
	/// </summary>
	public void Init(Structure a_OwnerStructure)
	{
		m_OwnerStructure = a_OwnerStructure;

		if (m_UpgradeGameObject != null)
		{
			m_UpgradeAnimations = m_UpgradeGameObject.GetComponentsInChildren<Animation>();
			m_UpgradeGameObject.SetActive(false);
		}

		if (m_OutlineGameObject != null)
		{
			m_OutlineAnimations = m_OutlineGameObject.GetComponentsInChildren<Animation>();
			// Hidden through SetAnimationNodeEnabled, so an AnimationNodeController, if present,
			// handles it instead of plain deactivation.
			SetAnimationNodeEnabled(m_OutlineGameObject, false);
		}

		// Arrow scale is the width relative to 3 cells, floored at 0.5: width 3 gives 1.0, and
		// width 1 gives 0.33, which is raised to 0.5.
		m_ArrowScale = m_OwnerStructure.Definition.m_StructureWidth / 3.0f;
		if( m_ArrowScale < 0.5f )
		{
			m_ArrowScale = 0.5f;
		}

		// Blueprint scale is the width relative to 2 cells: width 2 gives 1.0 and width 3 gives
		// 1.5, with the same 0.5 floor.
		m_BluePrintScale = m_OwnerStructure.Definition.m_StructureWidth / 2.0f;
		if( m_BluePrintScale < 0.5f )
		{
			m_BluePrintScale = 0.5f;
		}
		m_IsInitialized = true;
	}

	/// <summary>
	/// Clip completion is detected only by isPlaying turning false, so every Animation is polled
	/// each frame. Each running visual is ORed into hasAnyAnimations to decide when the upgrade is
	/// done.
	/// </summary>
	private void Update()
	{
		if (!m_IsInitialized)
		{
			return;
		}

		bool hasAnyAnimations = false;

		if (m_UpgradeGameObject != null)
		{
			bool isPlaying = false;

			// Unlike the other loops, this one does not break early, because every clip's time
			// must be checked against the swap threshold.
			foreach (Animation animation in m_UpgradeAnimations)
			{
				if( animation.isPlaying == true )
				{
					isPlaying = true;
				}

				foreach( AnimationState state in animation )
				{
					if (state.time >= m_UpgradeModelSwapTime)
					{
						// Reached on every later frame too; the callback is cleared after its
						// first call, so it fires once.
						RaiseAndClearUpgradeModelSwap();
					}
				}
			}

			if (!isPlaying)
			{
				// Hides the upgrade object once all its clips end, or at once if none were
				// started.
				m_UpgradeGameObject.SetActive(false);
			}

			hasAnyAnimations |= isPlaying;
		}

		if (m_OutlineGameObject != null && m_OutlineAnimationState != EAnimationState.None)
		{
			bool isPlaying = false;

			foreach (Animation animation in m_OutlineAnimations)
			{
				if (animation.isPlaying)
				{
					isPlaying = true;
					break;
				}
			}

			if (!isPlaying)
			{
				switch (m_OutlineAnimationState)
				{
					// The appear clip has finished, so the outline settles on Moving if that is
					// the current request and otherwise on Invalid. Selected and None requests
					// already switch the outline to Vanishing.
					case EAnimationState.Appearing:
						if (m_InteractionState == EInteractionState.Moving)
						{
							m_OutlineAnimationState = EAnimationState.Moving;
						}
						else
						{
							m_OutlineAnimationState = EAnimationState.Invalid;
						}
						break;

					case EAnimationState.Vanishing:
						m_OutlineAnimationState = EAnimationState.None;
						SetAnimationNodeEnabled(m_OutlineGameObject, false);
						break;
				}
			}

			hasAnyAnimations |= isPlaying;
		}

		if (m_Arrow != null && m_ArrowAnimationState != EAnimationState.None)
		{
			bool isPlaying = false;

			foreach (Animation animation in m_ArrowVisualAnimations)
			{
				if (animation.isPlaying)
				{
					isPlaying = true;
					break;
				}
			}

			if (!isPlaying)
			{
				switch (m_ArrowAnimationState)
				{
					// The appear clip has finished, so the arrow rests in the state matching the
					// current request. A None request would already have switched it to Vanishing,
					// so None is not listed.
					case EAnimationState.Appearing:
						switch (m_InteractionState)
						{
							case EInteractionState.Selected:
								m_ArrowAnimationState = EAnimationState.Selected;
								break;
							case EInteractionState.Moving:
								m_ArrowAnimationState = EAnimationState.Moving;
								break;
							case EInteractionState.Invalid:
								m_ArrowAnimationState = EAnimationState.Invalid;
								break;
						}
						break;

					case EAnimationState.Vanishing:
						m_ArrowAnimationState = EAnimationState.None;
						// Returns the arrow to the pool and nulls m_Arrow, so the next non-None
						// request instantiates a fresh one.
						TryDisable(ref m_Arrow);
						break;
				}
			}

			hasAnyAnimations |= isPlaying;
		}
		
		// The blueprint appears as a skinned mesh. Once the appear clips end, the skinned mesh is
		// hidden and the static mesh is shown for the resting Selected state.
		if (m_Blueprint != null)
		{
			if (m_BlueprintAnimationState == EAnimationState.Appearing)
			{
				bool isPlaying = false;

				foreach (Animation animation in m_BlueprintAppearAnimations)
				{
					if (animation.isPlaying)
					{
						isPlaying = true;
						break;
					}
				}

				if (!isPlaying)
				{
					m_BlueprintAnimationState = EAnimationState.Selected;
					m_BlueprintSkinnedMesh.SetActive(false);
					SetAnimationNodeEnabled(m_BlueprintStaticMesh, true);
				}

				hasAnyAnimations |= isPlaying;
			}

			if (m_BlueprintAnimationState == EAnimationState.Vanishing)
			{
				bool isPlaying = m_BlueprintVanishAnimation.isPlaying;

				if (!isPlaying)
				{
					m_BlueprintAnimationState = EAnimationState.None;
					TryDisable(ref m_Blueprint);
				}

				hasAnyAnimations |= isPlaying;
			}
		}

		// Nothing tracked is playing, which includes the case where no visuals exist at all; the
		// done callback, if set, is raised once here.
		if (!hasAnyAnimations)
		{
			RaiseAndClearUpgradeDone();
		}
	}

	/// <summary>
	/// Any callbacks still pending from an earlier call are replaced without being invoked.
	/// </summary>
	public void ShowUpgradeAnimations(Action a_CallbackWhenDone = null, Action a_CallbackOnModelSwap = null)
	{
		m_OnUpgradeModelSwap = a_CallbackOnModelSwap;
		m_OnUpgradeDone = a_CallbackWhenDone;

		if (m_UpgradeGameObject != null)
		{
			m_UpgradeGameObject.SetActive(true);

			if (m_UpgradeArrows != null)
			{
				// Resets the arrows' world rotation before the clips start again.
				m_UpgradeArrows.rotation = Quaternion.identity;
			}

			foreach (Animation animation in m_UpgradeAnimations)
			{
				animation.Play();
			}
			m_AudioPlayer.Play();
		}
		else
		{
			// Without an upgrade object, both callbacks fire at once, swap first, keeping the same
			// order as the animated path.
			RaiseAndClearUpgradeModelSwap();
			RaiseAndClearUpgradeDone();
		}
	}

	public void SetInteractionState(EInteractionState a_InteractionState)
	{
		// Repeated requests for the same state are ignored, so the setters run only on real
		// transitions.
		if (m_InteractionState == a_InteractionState)
		{
			return;
		}

		m_InteractionState = a_InteractionState;

		switch (m_InteractionState)
		{
			case EInteractionState.None:
				DisableVisuals();
				break;
			case EInteractionState.Selected:
				SetSelectionVisuals();
				break;
			case EInteractionState.Moving:
				SetMovingVisuals();
				break;
			case EInteractionState.Invalid:
				SetInvalidVisuals();
				break;
		}
	}

	/// <summary>
	/// Hands the pooled arrow and blueprint back so they do not outlive this component.
	/// </summary>
	private void OnDestroy()
	{
		TryDisable(ref m_Arrow);
		TryDisable(ref m_Blueprint);
	}

	private VGPoolableObject InstantiatePrefab(GameObject a_Prefab, Vector3 a_Position, float a_Scale)
	{
		if (a_Prefab != null)
		{
			// Turrets and destructibles ignore the given position and use this object's own
			// position; destructibles also skip width scaling.
			if (m_OwnerStructure.Definition.m_StructureType == GameData.EStructureType.Turret)
			{
				a_Position = transform.position;
			}
			else if( m_OwnerStructure.Definition.m_StructureType == GameData.EStructureType.Destructible )
			{
				a_Position = transform.position;
				a_Scale = 1.0f;
			}

			VGPoolableObject instantiatedObject;
			ObjectPoolManager.GetObject(a_Prefab, out instantiatedObject, true);

			instantiatedObject.Transform.position = a_Position;
			instantiatedObject.Transform.rotation = transform.rotation;
			// Only x and z are multiplied, keeping the prefab's height: a scale of 1.5 turns
			// (1,1,1) into (1.5,1,1.5).
			Vector3 scale = a_Prefab.transform.localScale;
			scale.x *= a_Scale;
			scale.z *= a_Scale;
			instantiatedObject.Transform.localScale = scale;
			// Installing CanReturnToPool as the release check resets this component's reference
			// and state whenever the object goes through release.
			instantiatedObject.TryReleaseObject = CanReturnToPool;
			instantiatedObject.ParentByFollowing(transform);
			instantiatedObject.Enable();

			return instantiatedObject;
		}
		else
		{
			Debug.LogError("Tried to instantiate a prefab that does not exist");
		}

		return null;
	}

	/// <summary>
	/// Takes the field by ref, so the caller's reference is nulled after Disable(true).
	/// </summary>
	private void TryDisable(ref VGPoolableObject a_Object)
	{
		if (a_Object != null)
		{
			a_Object.Disable(true);
			a_Object = null;
		}
	}

	/// <summary>
	/// Starts vanish clips for every visual that is showing; actual removal waits for Update to see
	/// the clips end. Visuals already None or Vanishing are left alone.
	/// </summary>
	private void DisableVisuals()
	{
		if (m_OutlineGameObject != null)
		{
			switch (m_OutlineAnimationState)
			{
				case EAnimationState.Appearing:
				case EAnimationState.Moving:
				case EAnimationState.Invalid:
					foreach (Animation animation in m_OutlineAnimations)
					{
						animation.Play(m_OutlineVanishAnimation.name);
					}
					m_OutlineAnimationState = EAnimationState.Vanishing;
					break;
			}
		}

		if (m_Arrow != null)
		{
			switch (m_ArrowAnimationState)
			{
				case EAnimationState.Appearing:
				case EAnimationState.Selected:
				case EAnimationState.Moving:
				case EAnimationState.Invalid:
					foreach (Animation animation in m_ArrowVisualAnimations)
					{
						animation.Play(m_ArrowVanishAnimation.name);
					}
					// Movement clips go back to normal speed, so an arrow leaving Invalid
					// vanishes, and can reappear, without the fast motion.
					foreach (Animation animation in m_ArrowMovementAnimations)
					{
						animation.Play(m_ArrowMoveAnimation_Normal.name);
					}
					foreach (Animation animation in m_CircleMovementAnimations)
					{
						animation.Play(m_CircleMoveAnimation_Normal.name);
					}

					m_ArrowAnimationState = EAnimationState.Vanishing;
					break;
			}
		}

		if (m_Blueprint != null)
		{
			switch (m_BlueprintAnimationState)
			{
				// Interrupting the appear: swaps from the skinned to the static mesh first, as
				// Update would have, then plays the vanish clip.
				case EAnimationState.Appearing:
					SetAnimationNodeEnabled(m_BlueprintStaticMesh, true);
					m_BlueprintSkinnedMesh.SetActive(false);
					m_BlueprintVanishAnimation.Play();
					m_BlueprintAnimationState = EAnimationState.Vanishing;
					break;
				case EAnimationState.Selected:
					m_BlueprintVanishAnimation.Play();
					m_BlueprintAnimationState = EAnimationState.Vanishing;
					break;
			}
		}
	}

	/// <summary>
	/// Selected shows the arrow and the blueprint but vanishes the outline.
	/// </summary>
	private void SetSelectionVisuals()
	{
		if (m_OutlineGameObject != null)
		{
			switch (m_OutlineAnimationState)
			{
				case EAnimationState.Appearing:
				case EAnimationState.Moving:
				case EAnimationState.Invalid:
					foreach (Animation animation in m_OutlineAnimations)
					{
						animation.Play(m_OutlineVanishAnimation.name);
					}
					m_OutlineAnimationState = EAnimationState.Vanishing;
					break;
			}
		}

		if (m_ArrowPrefab != null)
		{
			if (m_Arrow == null)
			{
				InstantiateArrow();
			}

			// From None or Vanishing the appear clip starts; from Moving only the state changes;
			// from Invalid the fast movement clips return to normal. Appearing is left for Update
			// to resolve.
			switch (m_ArrowAnimationState)
			{
				case EAnimationState.None:
				case EAnimationState.Vanishing:
					foreach (Animation animation in m_ArrowVisualAnimations)
					{
						animation.Play(m_ArrowAppearAnimation.name);
					}
					m_ArrowAnimationState = EAnimationState.Appearing;
					break;
				case EAnimationState.Moving:
					m_ArrowAnimationState = EAnimationState.Selected;
					break;
				case EAnimationState.Invalid:
					foreach (Animation animation in m_ArrowMovementAnimations)
					{
						animation.Play(m_ArrowMoveAnimation_Normal.name);
					}
					foreach (Animation animation in m_CircleMovementAnimations)
					{
						animation.Play(m_CircleMoveAnimation_Normal.name);
					}
					m_ArrowAnimationState = EAnimationState.Selected;
					break;
			}
		}

		if (m_BlueprintPrefab != null)
		{
			if (m_Blueprint == null)
			{
				InstantiateBlueprint();
			}

			SetBlueprintVisuals(false);
		}
	}

	/// <summary>
	/// Moving shows the outline, the arrow and the blueprint, with normal arrow motion.
	/// </summary>
	private void SetMovingVisuals()
	{
		if (m_OutlineGameObject != null)
		{
			switch (m_OutlineAnimationState)
			{
				case EAnimationState.None:
				case EAnimationState.Vanishing:
					SetAnimationNodeEnabled(m_OutlineGameObject, true);
					foreach (Animation animation in m_OutlineAnimations)
					{
						animation.Play(m_OutlineAppearAnimation.name);
					}
					m_OutlineAnimationState = EAnimationState.Appearing;
					break;
				// The outline is already visible when leaving Invalid, so only the state changes.
				case EAnimationState.Invalid:
					m_OutlineAnimationState = EAnimationState.Moving;
					break;
			}
		}

		if (m_ArrowPrefab != null)
		{
			if (m_Arrow == null)
			{
				InstantiateArrow();
			}

			switch (m_ArrowAnimationState)
			{
				case EAnimationState.None:
				case EAnimationState.Vanishing:
					foreach (Animation animation in m_ArrowVisualAnimations)
					{
						animation.Play(m_ArrowAppearAnimation.name);
					}
					m_ArrowAnimationState = EAnimationState.Appearing;
					break;
				case EAnimationState.Selected:
					m_ArrowAnimationState = EAnimationState.Moving;
					break;
				case EAnimationState.Invalid:
					foreach (Animation animation in m_ArrowMovementAnimations)
					{
						animation.Play(m_ArrowMoveAnimation_Normal.name);
					}
					foreach (Animation animation in m_CircleMovementAnimations)
					{
						animation.Play(m_CircleMoveAnimation_Normal.name);
					}
					m_ArrowAnimationState = EAnimationState.Moving;
					break;
			}
		}

		if (m_BlueprintPrefab != null)
		{
			if (m_Blueprint == null)
			{
				InstantiateBlueprint();
			}

			SetBlueprintVisuals(false);
		}
	}

	/// <summary>
	/// Same visuals as Moving, but with fast arrow and circle motion and the invalid blueprint
	/// texture.
	/// </summary>
	private void SetInvalidVisuals()
	{
		if (m_OutlineGameObject != null)
		{
			switch (m_OutlineAnimationState)
			{
				case EAnimationState.None:
				case EAnimationState.Vanishing:
					SetAnimationNodeEnabled(m_OutlineGameObject, true);
					foreach (Animation animation in m_OutlineAnimations)
					{
						animation.Play(m_OutlineAppearAnimation.name);
					}
					m_OutlineAnimationState = EAnimationState.Appearing;
					break;
				case EAnimationState.Moving:
					m_OutlineAnimationState = EAnimationState.Invalid;
					break;
			}
		}

		if (m_ArrowPrefab != null)
		{
			if (m_Arrow == null)
			{
				InstantiateArrow();
			}

			switch (m_ArrowAnimationState)
			{
				case EAnimationState.None:
				case EAnimationState.Vanishing:
					foreach (Animation animation in m_ArrowVisualAnimations)
					{
						animation.Play(m_ArrowAppearAnimation.name);
					}
					// The fast movement clips start with the appear clip, so the arrow appears
					// already in invalid motion.
					foreach (Animation animation in m_ArrowMovementAnimations)
					{
						animation.Play(m_ArrowMoveAnimation_Fast.name);
					}
					foreach (Animation animation in m_CircleMovementAnimations)
					{
						animation.Play(m_CircleMoveAnimation_Fast.name);
					}
					m_ArrowAnimationState = EAnimationState.Appearing;
					break;
				// Appearing is included here, unlike in the other setters, so the state jumps
				// straight to Invalid while the appear clip may still run; Update's Appearing case
				// then no longer matches.
				case EAnimationState.Appearing:
				case EAnimationState.Selected:
				case EAnimationState.Moving:
					foreach (Animation animation in m_ArrowMovementAnimations)
					{
						animation.Play(m_ArrowMoveAnimation_Fast.name);
					}
					foreach (Animation animation in m_CircleMovementAnimations)
					{
						animation.Play(m_CircleMoveAnimation_Fast.name);
					}
					m_ArrowAnimationState = EAnimationState.Invalid;
					break;
				default:
					Debug.LogError(string.Format("Unexpected arrow animation state: {0}", m_ArrowAnimationState));
					break;
			}
		}

		if (m_BlueprintPrefab != null)
		{
			if (m_Blueprint == null)
			{
				InstantiateBlueprint();
			}

			SetBlueprintVisuals(true);
		}
	}

	/// <summary>
	/// The texture depends only on width: exactly 3 uses the 3x3 pair, and any other width uses the
	/// 2x2 pair. Both renderers are set so the skinned-to-static swap keeps the same look.
	/// </summary>
	private void SetBlueprintVisuals(bool a_Invalid)
	{
		if (m_OwnerStructure.Definition.m_StructureWidth == 3)
		{
			m_BlueprintSkinnedRenderer.material.mainTexture = a_Invalid ? m_BlueprintTexture_3x3_Invalid : m_BlueprintTexture_3x3;
			m_BlueprintRenderer.material.mainTexture = a_Invalid ? m_BlueprintTexture_3x3_Invalid : m_BlueprintTexture_3x3;
		}
		else
		{
			m_BlueprintSkinnedRenderer.material.mainTexture = a_Invalid ? m_BlueprintTexture_2x2_Invalid : m_BlueprintTexture_2x2;
			m_BlueprintRenderer.material.mainTexture = a_Invalid ? m_BlueprintTexture_2x2_Invalid : m_BlueprintTexture_2x2;
		}

		// Appearing and Selected keep their current clips. None starts the appear; Vanishing
		// reverses by stopping the vanish clip, restoring the skinned mesh and replaying the
		// appear clips.
		switch (m_BlueprintAnimationState)
		{
			case EAnimationState.None:
				foreach (Animation animation in m_BlueprintAppearAnimations)
				{
					animation.Play();
				}
				m_BlueprintAnimationState = EAnimationState.Appearing;
				break;
			case EAnimationState.Vanishing:
				m_BlueprintVanishAnimation.Stop();
				SetAnimationNodeEnabled(m_BlueprintStaticMesh, false);
				m_BlueprintSkinnedMesh.SetActive(true);

				foreach (Animation animation in m_BlueprintAppearAnimations)
				{
					animation.Stop();
					// Stop then Play so each appear clip starts from its beginning.
					animation.Play();
				}
				m_BlueprintAnimationState = EAnimationState.Appearing;
				break;
		}
	}

	/// <summary>
	/// Called on every Update frame without running animations; the null check makes this a no-op
	/// until ShowUpgradeAnimations sets a callback.
	/// </summary>
	private void RaiseAndClearUpgradeDone()
	{
		if (m_OnUpgradeDone != null)
		{
			m_OnUpgradeDone();
			m_OnUpgradeDone = null;
		}
	}

	private void RaiseAndClearUpgradeModelSwap()
	{
		if (m_OnUpgradeModelSwap != null)
		{
			m_OnUpgradeModelSwap();
			m_OnUpgradeModelSwap = null;
		}
	}

	/// <summary>
	/// Always allows release. First it forgets whichever of the arrow or blueprint is being
	/// released and resets that visual's state to None, so the next setter instantiates a new one.
	/// </summary>
	private bool CanReturnToPool(VGPoolableObject a_Object)
	{
		if (a_Object == m_Arrow)
		{
			m_Arrow = null;
			m_ArrowAnimationState = EAnimationState.None;
		}
		else if (a_Object == m_Blueprint)
		{
			m_Blueprint = null;
			m_BlueprintAnimationState = EAnimationState.None;
		}

		return true;
	}

	/// <summary>
	/// Spawns the arrow at the structure centre and replaces the cached animation arrays with those
	/// of the new instance's ArrowAnimations.
	/// </summary>
	private void InstantiateArrow()
	{
		m_Arrow = InstantiatePrefab(m_ArrowPrefab, m_OwnerStructure.Centre, m_ArrowScale);

		ArrowAnimations arrowAnimations = m_Arrow.GetComponent<ArrowAnimations>();
		m_ArrowVisualAnimations = arrowAnimations.VisualAnimations;
		m_ArrowMovementAnimations = arrowAnimations.ArrowMovementAnimations;
		m_CircleMovementAnimations = arrowAnimations.CircleMovementAnimations;
	}

	/// <summary>
	/// Starts with the skinned mesh shown and the static mesh hidden, matching the Appearing phase
	/// that SetBlueprintVisuals begins.
	/// </summary>
	private void InstantiateBlueprint()
	{
		m_Blueprint = InstantiatePrefab(m_BlueprintPrefab, m_OwnerStructure.Centre, m_BluePrintScale);

		BlueprintAnimations blueprintAnimations = m_Blueprint.GetComponent<BlueprintAnimations>();
		m_BlueprintAppearAnimations = blueprintAnimations.AppearAnimations;
		m_BlueprintVanishAnimation = blueprintAnimations.VanishAnimation;
		m_BlueprintSkinnedMesh = blueprintAnimations.SkinnedMesh;
		m_BlueprintStaticMesh = blueprintAnimations.StaticMesh;
		m_BlueprintSkinnedRenderer = m_BlueprintSkinnedMesh.GetComponent<SkinnedMeshRenderer>();
		m_BlueprintRenderer = m_BlueprintStaticMesh.GetComponent<MeshRenderer>();
		SetAnimationNodeEnabled(m_BlueprintStaticMesh, false);
		m_BlueprintSkinnedMesh.SetActive(true);
	}

	/// <summary>
	/// Prefers an AnimationNodeController when the object has one; otherwise it toggles the
	/// GameObject itself.
	/// </summary>
	private void SetAnimationNodeEnabled(GameObject a_GameObject, bool a_Enabled)
	{
		AnimationNodeController animationNodeController = a_GameObject.GetComponent<AnimationNodeController>();
		if (animationNodeController != null)
		{
			animationNodeController.SetEnabled(a_Enabled);
		}
		else
		{
			a_GameObject.SetActive(a_Enabled);
		}
	}
	#endregion // Methods
}
