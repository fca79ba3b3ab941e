/*
 * Holds a unit's faction, targetability, reticule anchor, velocity and cached model parts. Awake
 * caches the GameObject, Transform, shielding and AI controller; Start fills renderers and
 * colliders unless AttachModel already did. Setting Faction moves the GameObject, its colliders
 * and its renderers onto the faction's layer. Velocity is measured by a per-frame coroutine that
 * runs only while the unit is not static. Targetability changes raise events only when the state
 * actually changes.
 */
using System.Collections;
using UnityEngine;

public sealed class Unit : MonoBehaviour
{
	public enum EFaction
	{
		PLAYER,
		ENEMY
	}

	public enum EUnitTargetableState
	{
		TARGETABLE,
		UNTARGETABLE
	}

	public event System.Action<Unit> EventUnitUntargetable;

	public event System.Action<EUnitTargetableState> OnUnitTargetabilityChanged;

	public event System.Action<bool> OnUnitSelected;

	[SerializeField]
	private AudioPlayer m_AudioPlayer;

	[SerializeField]
	private CheckFrustum m_VisibilityChecker;

	[SerializeField]
	private Transform m_ReticuleNode;

	[SerializeField]
	private float m_HealAmount = 0.5f;

	[SerializeField]
	private SquadSelectionVisuals m_SelectionVisuals;

	/// <summary>
	/// Public field: writing it directly skips the targetability events.
	/// </summary>
	public EUnitTargetableState m_UnitTargetableState;

	private GameObject m_GameObject;

	private Transform m_Transform;

	private Collider m_MainCollider;

	private Collider[] m_AllColliders;

	private Renderer[] m_ChildRenderers;

	/// <summary>
	/// Starts true, so no velocity tracking runs until IsStatic is set false.
	/// </summary>
	private bool m_IsStatic = true;

	private float m_Speed;

	private Vector3 m_PreviousPosition = Vector3.zero;

	private Vector3 m_CurrentPosition = Vector3.zero;

	private int m_ThreatLevel = 1;

	private EFaction m_Faction = EFaction.ENEMY;

	private AvailableUnit m_AvailableUnit;

	private UnitShielding m_UnitShielding;

	private Shield m_Shield;

	private Transform m_Model;

	public AvailableUnit AvailableUnit
	{
		get
		{
			return m_AvailableUnit;
		}
		// Write-once: a second assignment logs an error and keeps the first value.
		set
		{
			if (m_AvailableUnit != null)
			{
				Debug.LogError("Unit.AvailableUnit.set: AvailableUnit was already set!");
			}
			else
			{
				m_AvailableUnit = value;
			}
		}
	}

	public UnitShielding UnitShielding
	{
		get
		{
			return m_UnitShielding;
		}
	}

	public Shield Shield
	{
		get
		{
			return m_Shield;
		}
	}

	public Transform Transform
	{
		get
		{
			return m_Transform;
		}
	}

	public EFaction Faction
	{
		get
		{
			return m_Faction;
		}
		set
		{
			m_Faction = value;
			// Fetched lazily here because Faction can be set before Awake has cached the
			// GameObject.
			if (m_GameObject == null)
			{
				m_GameObject = base.gameObject;
			}
			m_GameObject.layer = Layers.GetUnitLayer(m_Faction);
			UpdateColliderLayers();
			// Renderers are iterated without a null check, so AttachModel or Start must have
			// filled them first.
			UpdateRenderLayers();
		}
	}

	public GameObject CachedGameObject
	{
		get
		{
			return m_GameObject;
		}
	}

	public bool IsPlayer
	{
		get
		{
			return m_Faction == EFaction.PLAYER;
		}
	}

	public float Speed
	{
		get
		{
			return m_Speed;
		}
		set
		{
			m_Speed = value;
		}
	}

	public Vector3 Velocity
	{
		get
		{
			if (m_IsStatic)
			{
				return Vector3.zero;
			}
			// Displacement over the last frame divided by the smoothed frame time: moving 0.5
			// units with smoothDeltaTime 0.02 gives 25 units per second.
			return (m_CurrentPosition - m_PreviousPosition) / Time.smoothDeltaTime;
		}
	}

	public Transform Model
	{
		get
		{
			return m_Model;
		}
	}

	public TurretManager TurretManager { get; private set; }

	public AIController AIController { get; private set; }

	public EUnitTargetableState UnitTargetableState
	{
		get
		{
			return m_UnitTargetableState;
		}
	}

	public int ThreatLevel
	{
		get
		{
			return m_ThreatLevel;
		}
		set
		{
			m_ThreatLevel = value;
		}
	}

	public Vector3 CenterOfObject
	{
		get
		{
			if (m_MainCollider != null)
			{
				return m_MainCollider.bounds.center;
			}
			return m_Transform.position;
		}
	}

	public Vector3 ClosestPointOfObject(Vector3 a_Position)
	{
		if (m_MainCollider != null)
		{
			// Closest point on the collider's axis-aligned bounds; without a collider this falls
			// back to CenterOfObject, which in turn uses the transform position.
			return m_MainCollider.ClosestPointOnBounds(a_Position);
		}
		return CenterOfObject;
	}

	public CheckFrustum VisibilityChecker
	{
		get
		{
			return m_VisibilityChecker;
		}
	}

	public bool Visible
	{
		get
		{
			if (m_VisibilityChecker != null)
			{
				return m_VisibilityChecker.Visible;
			}
			// Units without a visibility checker count as always visible.
			return true;
		}
	}

	public bool IsStatic
	{
		set
		{
			if (m_IsStatic != value)
			{
				m_IsStatic = value;
				if (!m_IsStatic)
				{
					// Started and stopped by name so that the string overload of StopCoroutine can
					// end it.
					StartCoroutine("TrackPositionForVelocity");
				}
				else
				{
					StopCoroutine("TrackPositionForVelocity");
				}
			}
		}
	}

	public Transform ReticuleTransform
	{
		get
		{
			return m_ReticuleNode ?? m_Transform;
		}
	}

	public Vector3 ReticulePosition
	{
		get
		{
			Vector3 result;
			if (m_ReticuleNode)
			{
				result = m_ReticuleNode.position;
			}
			else
			{
				// Without a reticule node, the reticule sits at the collider centre but at the
				// transform's height.
				result = CenterOfObject;
				result.y = Transform.position.y;
			}
			return result;
		}
	}

	public Vector3 ReticuleScale
	{
		get
		{
			return (!m_ReticuleNode) ? Vector3.one : m_ReticuleNode.localScale;
		}
	}

	private void Awake()
	{
		m_GameObject = base.gameObject;
		m_Transform = base.transform;
		m_UnitShielding = GetComponent<UnitShielding>();
		AIController = GetComponentInChildren<AIController>();
	}

	private void Start()
	{
		TurretManager = GetComponentInChildren<TurretManager>();
		// The null checks keep whatever AttachModel already cached.
		if (m_ChildRenderers == null)
		{
			m_ChildRenderers = m_GameObject.GetComponentsInChildren<Renderer>();
		}
		if (m_MainCollider == null)
		{
			m_MainCollider = m_GameObject.GetComponent<Collider>();
		}
		if (m_AllColliders == null)
		{
			m_AllColliders = m_GameObject.GetComponentsInChildren<Collider>();
		}
		if (m_SelectionVisuals)
		{
			// Needs AvailableUnit set before Start whenever selection visuals are assigned.
			m_SelectionVisuals.Init(m_AvailableUnit.m_UnitDefinition.m_Class.m_ClassIndex);
		}
	}

	public void SetShield(Shield a_Shield)
	{
		if (m_Shield)
		{
			Debug.LogError("Unit: Attempting to set shield when one is already set", this);
		}
		else
		{
			m_Shield = a_Shield;
		}
	}

	public void AttachModel(GameObject a_Model)
	{
		Transform modelTransform = a_Model.transform;
		// The model is placed at the unit's local origin with no local rotation.
		modelTransform.parent = base.transform;
		modelTransform.localPosition = Vector3.zero;
		modelTransform.localRotation = Quaternion.identity;
		m_ChildRenderers = a_Model.GetComponentsInChildren<Renderer>();
		m_MainCollider = a_Model.GetComponentInChildren<Collider>();
		m_AllColliders = a_Model.GetComponentsInChildren<Collider>();
		m_VisibilityChecker = a_Model.GetComponentInChildren<CheckFrustum>();
		// Layers are not reapplied here; setting Faction afterwards puts the model's colliders and
		// renderers on the faction layer.
		m_Model = modelTransform;
	}

	private void UpdateColliderLayers()
	{
		int unitLayer = Layers.GetUnitLayer(m_Faction);
		if (m_MainCollider != null)
		{
			m_MainCollider.gameObject.layer = unitLayer;
		}
		if (m_AllColliders != null)
		{
			foreach (Collider collider in m_AllColliders)
			{
				collider.gameObject.layer = unitLayer;
			}
		}
	}

	private void UpdateRenderLayers()
	{
		int unitLayer = Layers.GetUnitLayer(m_Faction);
		foreach (Renderer renderer in m_ChildRenderers)
		{
			renderer.gameObject.layer = unitLayer;
		}
	}

	private IEnumerator TrackPositionForVelocity()
	{
		m_CurrentPosition = m_Transform.position;
		while (true)
		{
			// Shifts the last position back each frame so Velocity always spans one frame.
			m_PreviousPosition = m_CurrentPosition;
			m_CurrentPosition = m_Transform.position;
			yield return null;
		}
	}

	public void SetUnitUntargetable()
	{
		if (m_UnitTargetableState != EUnitTargetableState.UNTARGETABLE)
		{
			m_UnitTargetableState = EUnitTargetableState.UNTARGETABLE;
			// Both events fire only on a real change: untargetable raises EventUnitUntargetable,
			// then OnUnitTargetabilityChanged.
			if (this.EventUnitUntargetable != null)
			{
				this.EventUnitUntargetable(this);
			}
			if (this.OnUnitTargetabilityChanged != null)
			{
				this.OnUnitTargetabilityChanged(EUnitTargetableState.UNTARGETABLE);
			}
		}
	}

	public void SetUnitTargetable()
	{
		if (m_UnitTargetableState != EUnitTargetableState.TARGETABLE)
		{
			m_UnitTargetableState = EUnitTargetableState.TARGETABLE;
			if (this.OnUnitTargetabilityChanged != null)
			{
				this.OnUnitTargetabilityChanged(EUnitTargetableState.TARGETABLE);
			}
		}
	}

	public void Heal()
	{
		// Adds a fraction of max health, truncated to int: MaxHealth 300 with m_HealAmount 0.5
		// adds 150.
		m_UnitShielding.Health += (int)(m_UnitShielding.MaxHealth * m_HealAmount);
		if (m_UnitShielding.HealthBar != null)
		{
			m_UnitShielding.HealthBar.OnUnitHeal();
		}
		if (m_AudioPlayer != null)
		{
			m_AudioPlayer.Play();
		}
	}

	public void SetSelectionVisuals(bool a_Visible)
	{
		if (m_SelectionVisuals)
		{
			m_SelectionVisuals.ShowSelectionVisuals(a_Visible);
		}
		if (this.OnUnitSelected != null)
		{
			this.OnUnitSelected(a_Visible);
		}
	}
}
